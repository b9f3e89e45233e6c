/*
 * Keeps the action running until a toy read passes the type filter, then completes. OnToyRead
 * writes the toyType and toyCode outputs and sets hasScanned, and Update calls SetAsDone on the
 * next update after it sees the flag. The subscription to ToyEventManager lasts for the whole
 * stage, so the callback can also run while the action is not executing. Resetting hasScanned in
 * OnExecuted means only reads after execution starts finish the action.
 */
using System.Linq;
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Waits for a toy from the list to be scanned.
    /// </summary>
    [ScriptNode("Actions/Toys/Wait For Toy Scan", "Waits for a toy in a list to be scanned.")]
    public sealed class WaitForToyScanScriptAction : ScriptAction, IToyEventReceiver
    {
        #region Input/Output Ports

        /// <summary>
        /// Null or empty accepts any toy type.
        /// </summary>
        [ScriptPort("filterToys", "An array of toy types to filter. Ignores the rest.")]
        [AllowNull]
        private readonly ArrayInputPort<ToyType> filterToys = new ArrayInputPort<ToyType>();

        /// <summary>
        /// Applies only to reads that pass the filter; other reads stay unconsumed.
        /// </summary>
        [ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
        private readonly InputPort<bool> consumeEvents = new InputPort<bool>(true);

        [ScriptPort("toyType", "The scanned toy type.")]
        private readonly OutputPort<ToyType> toyType = new OutputPort<ToyType>();

        [ScriptPort("toyCode", "The toy code.")]
        private readonly OutputPort<ulong> toyCode = new OutputPort<ulong>();

        #endregion

        #region ScriptNode Interface

        public string ReceiverName
        {
            get
            {
                if (Stage.Script != null)
                    return string.Format("{0} (NodeID: {1}) in stage {2}, script {3}", NodeName, ID, Stage.StageName, Stage.Script.Name);
                else
                    return string.Format("{0} (NodeID: {1}) in stage {2}, library {3}", NodeName, ID, Stage.StageName, Library.Name);
            }
        }

        /// <summary>
        /// hasScanned is reset before subscribing, so a stale flag can't finish the action.
        /// </summary>
        protected override void OnInit(bool stage)
        {
            hasScanned = false;
            if (stage)
                ToyEventManager.SubscribeReadEvents(this);
            base.OnInit(stage);
        }

        protected override void OnDeinit(bool stage)
        {
            if (stage)
                ToyEventManager.UnsubscribeReadEvents(this);
            hasScanned = false;
            base.OnDeinit(stage);
        }
        #endregion

        #region ScriptAction Interface

        /// <summary>
        /// Drops any read that arrived before this execution, so the action waits for a new one.
        /// </summary>
        protected override void OnExecuted()
        {
            // Clear old events.
            hasScanned = false;
        }

        /// <summary>
        /// Completion happens here on the update loop, not inside the callback.
        /// </summary>
        public override void Update(float dt)
        {
            if (hasScanned)
                SetAsDone();
        }
        #endregion

        #region IToyEventReceiver Interface

        public void OnToyRead(ToyEventData toyData, out bool consumeEvent)
        {
            // There is no queue or enabled check here: a later matching read before the next
            // Update overwrites the outputs of an earlier one.
            if (ContainsToy(toyData.type))
            {
                toyType.Value = toyData.type;
                toyCode.Value = toyData.code;

                hasScanned = true;
                consumeEvent = consumeEvents.GetValue();
            }
            else
            {
                consumeEvent = false;
            }
        }
        #endregion

        #region Privates

        /// <summary>
        /// Same linear search as in ToyScanScriptEvent: it returns true for a null or empty filter
        /// or a listed type, and false otherwise.
        /// </summary>
        private bool ContainsToy(ToyType toyType)
        {
            var filteredToys = filterToys.GetValue();

            // If no filters, pass everything.
            if (filteredToys == null || filteredToys.Length <= 0)
                return true;

            for (int id = 0; id < filteredToys.Length; ++id)
            {
                if (filteredToys[id] == toyType)
                    return true;
            }

            // Else, not passed, do not pass data.
            return false;
        }

        /// <summary>
        /// Set by OnToyRead and read by Update; it is cleared on init, deinit and each execution.
        /// </summary>
        private bool hasScanned = false;
        #endregion
    }
}
