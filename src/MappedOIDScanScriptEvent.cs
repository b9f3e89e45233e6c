/*
 * Raises a script event for each mapped ID passed to OnMappedOIDScan, while raw OID scans given to
 * OnOIDScanned are declined without being consumed. Accepted IDs go into a locked queue, and
 * Update takes at most one per call into the mappedID output and then fires the event.
 * Subscription to OIDScanEventManager follows stage init and deinit, and the queue is emptied at
 * both points. With useQueue false, only the newest pending ID is kept, and IDs that arrive while
 * the event is busy are refused.
 */
using System.Collections.Generic;
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Event that handles scanned OIDs mapped to our IDs.
    /// </summary>
    [ScriptNode("Events/Toys/Mapped OID Scan Event", "An event that occurs when a OID has been scanned through a visual scanner and mapped to our ID.")]
    public sealed class MappedOIDScanScriptEvent : ScriptEvent, IOIDEventReceiver
    {
        #region Input/Output Ports

        /// <summary>
        /// False keeps just the newest ID and refuses IDs that arrive while the event is busy.
        /// </summary>
        [ScriptPort("useQueue", "If a queue should be used for scan events, to make sure none is missed.")]
        private readonly InputPort<bool> useQueue = new InputPort<bool>(true);

        /// <summary>
        /// Unset counts as enabled; a false value rejects IDs without consuming them.
        /// </summary>
        [ScriptPort("enabledVar", "A variable that controls if this event is enabled or not.")]
        [AllowNull]
        private readonly InputPort<ScriptVariable<bool>> enabledVar = new InputPort<ScriptVariable<bool>>()
            { AllowBindings = false };

        [ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
        private readonly InputPort<bool> consumeEvents = new InputPort<bool>(true);

        /// <summary>
        /// Holds the ID dequeued by the latest Update, set before the event fires.
        /// </summary>
        [ScriptPort("mappedID", "The mapped ID.")]
        private readonly OutputPort<uint> mappedID = new OutputPort<uint>();

        #endregion

        public MappedOIDScanScriptEvent()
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
        /// Clearing comes before subscribing, so IDs from an earlier run never fire.
        /// </summary>
        protected override void OnInit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                lock (scanQueue)
                    scanQueue.Clear();

                OIDScanEventManager.SubscribeReadEvents(this);
            }

            base.OnInit(stage);
        }

        protected override void OnDeinit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                OIDScanEventManager.UnsubscribeReadEvents(this);

                lock (scanQueue)
                    scanQueue.Clear();
            }

            base.OnDeinit(stage);
        }

        /// <summary>
        /// At most one ID becomes an event per call, and none while the previous event is still
        /// running.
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
                    mappedID.Value = scanQueue.Dequeue();

                    OnEventOccured();
                }
            }
        }
        #endregion

        #region IOIDEventReceiver Interface

        /// <summary>
        /// This node only reacts to mapped IDs, so raw OIDs are always left unconsumed.
        /// </summary>
        public void OnOIDScanned(OIDEventData oidData, out bool consumeEvent)
        {
            // Ignore these.
            consumeEvent = false;
        }

        /// <summary>
        /// consumeEvent is true only when the ID was queued and consumeEvents is true. Example:
        /// useQueue false and the event busy gives an early return with false, and the queue is
        /// left untouched.
        /// </summary>
        public void OnMappedOIDScan(uint mappedID, out bool consumeEvent)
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
            // A null variable is treated as enabled.
            if (enabled == null || enabled.Value)
            {
                lock (scanQueue)
                {
                    // Without the queue a new ID replaces any still pending one instead of waiting
                    // behind it.
                    if (!useQueueVal)
                        scanQueue.Clear();
                    scanQueue.Enqueue(mappedID);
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
        /// Touched by both the callback and Update, so every access locks it.
        /// </summary>
        private readonly Queue<uint> scanQueue = new Queue<uint>();
        #endregion
    }
}
