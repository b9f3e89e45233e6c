/*
 * Turns toy reads passed to OnToyRead into script events, accepting only reads that pass both the
 * enabled variable and the toy type filter. Accepted reads go into a locked queue, and Update
 * takes at most one per call into the toyType and toyCode outputs and then fires the event.
 * Subscription to ToyEventManager follows stage init and deinit, with the queue emptied at both
 * points. With useQueue false, only the newest pending read is kept, and reads arriving while busy
 * are refused.
 */
using System.Collections.Generic;
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Event that handles scanned toys.
    /// </summary>
    [ScriptNode("Events/Toys/Toy Scan Event",
        "An event that occurs when a NFC chip has been scanned.", OldClassFullName = "Nfc.ScriptingNodes.ToyScanScriptEvent")]
    public sealed class ToyScanScriptEvent : ScriptEvent, IToyEventReceiver
    {
        #region Input/Output Ports

        /// <summary>
        /// False keeps only the newest read and refuses reads while the event is busy.
        /// </summary>
        [ScriptPort("useQueue", "If a queue should be used for scan events, to make sure none is missed.")]
        private readonly InputPort<bool> useQueue = new InputPort<bool>(true);

        /// <summary>
        /// Unset counts as enabled; false rejects reads without consuming them.
        /// </summary>
        [ScriptPort("enabledVar", "A variable that controls if this event is enabled or not.")]
        [AllowNull]
        private readonly InputPort<ScriptVariable<bool>> enabledVar = new InputPort<ScriptVariable<bool>>()
            { AllowBindings = false };

        /// <summary>
        /// Null or empty accepts every toy type; otherwise only listed types pass.
        /// </summary>
        [ScriptPort("filterToys", "An array of toy types to filter. Ignores the rest.")]
        [AllowNull]
        private readonly ArrayInputPort<ToyType> filterToys = new ArrayInputPort<ToyType>();

        [ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
        private readonly InputPort<bool> consumeEvents = new InputPort<bool>(true);

        [ScriptPort("toyType", "The scanned toy type.")]
        private readonly OutputPort<ToyType> toyType = new OutputPort<ToyType>();

        [ScriptPort("toyCode", "The toy code.")]
        private readonly OutputPort<ulong> toyCode = new OutputPort<ulong>();

        #endregion

        public ToyScanScriptEvent()
        {

        }

        #region ScriptEvent Interface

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
        /// Emptied before subscribing so reads from an earlier run never fire.
        /// </summary>
        protected override void OnInit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                lock (scanQueue)
                    scanQueue.Clear();

                ToyEventManager.SubscribeReadEvents(this);
            }

            base.OnInit(stage);
        }

        protected override void OnDeinit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                ToyEventManager.UnsubscribeReadEvents(this);

                lock (scanQueue)
                    scanQueue.Clear();
            }

            base.OnDeinit(stage);
        }

        /// <summary>
        /// One read per call and none while the previous event runs, so a burst drains over several
        /// updates.
        /// </summary>
        public override void Update(float dt)
        {
            // Do not process further events while processing this one.
            if (IsBusy)
                return;

            // Handle events if any available.
            lock (scanQueue)
            {
                if (scanQueue.Count > 0)
                {
                    // Type and code come from the same read and are set before OnEventOccured so
                    // triggered nodes see them.
                    var toy = scanQueue.Dequeue();
                    toyType.Value = toy.type;
                    toyCode.Value = toy.code;

                    OnEventOccured();
                }
            }
        }
        #endregion

        #region IToyEventReceiver Interface

        /// <summary>
        /// consumeEvent takes the consumeEvents value only when the read was queued; filtered,
        /// disabled or refused reads stay unconsumed.
        /// </summary>
        public void OnToyRead(ToyEventData toyData, out bool consumeEvent)
        {
            // Check if we will use the queue as is, or clear it first.
            bool useQueueVal = useQueue.GetValue();

            // If we do not use queue and still processing, abort this early.
            if (!useQueueVal && IsBusy)
            {
                consumeEvent = false;
                return;
            }

            // On script event, we do things as usual!
            var enabled = enabledVar.GetValue();
            // Both checks must pass: with the filter [A, B], a read of type C is dropped even when
            // enabled.
            if ((enabled == null || enabled.Value) && ContainsToy(toyData.type))
            {
                lock (scanQueue)
                {
                    // Without the queue a new read replaces any pending one.
                    if (!useQueueVal)
                        scanQueue.Clear();
                    scanQueue.Enqueue(toyData);
                }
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
        /// Linear search of the filter array, read fresh on each call. Example: filter [A, B] and
        /// type B match at index 1 and return true; type C runs through both entries and returns
        /// false.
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
        /// Shared by the callback and Update, so every access locks it.
        /// </summary>
        private readonly Queue<ToyEventData> scanQueue = new Queue<ToyEventData>();
        #endregion
    }
}
