/*
 * Turns coordinates delivered through OnCoordinateScanned into script events. Each accepted
 * coordinate is stored in a locked queue, and Update takes at most one per call into the X and Y
 * outputs and then fires the event. Subscription to CoordinateEventManager follows stage init and
 * deinit, and the queue is emptied at both points so coordinates from one run never fire in the
 * next. With useQueue false, at most the newest coordinate is pending, and scans that arrive while
 * the event is busy are refused.
 */
using System.Collections.Generic;
using CalmScript;

namespace Toys.ScriptingNodes
{
    /// <summary>
    /// Event that handles received coordinates.
    /// </summary>
    [ScriptNode("Events/Toys/Coordinate Scan Event", "An event that occurs when a coordinate has been scanned through a visual scanner.")]
    public sealed class CoordinateScanScriptEvent : ScriptEvent, ICoordinateEventReceiver
    {
        #region Input/Output Ports

        /// <summary>
        /// True keeps every accepted scan in arrival order; false keeps only the newest and refuses
        /// scans while the event is busy.
        /// </summary>
        [ScriptPort("useQueue", "If a queue should be used for scan events, to make sure none is missed.")]
        private readonly InputPort<bool> useQueue = new InputPort<bool>(true);

        /// <summary>
        /// Left unset, the event counts as enabled; a variable holding false rejects scans without
        /// consuming them.
        /// </summary>
        [ScriptPort("enabledVar", "A variable that controls if this event is enabled or not.")]
        [AllowNull]
        private readonly InputPort<ScriptVariable<bool>> enabledVar = new InputPort<ScriptVariable<bool>>()
            { AllowBindings = false };

        [ScriptPort("consumeEvents", "If scan events are consumed when handled.")]
        private readonly InputPort<bool> consumeEvents = new InputPort<bool>(true);

        [ScriptPort("X", "The X Coordinate")]
        private readonly OutputPort<float> outX = new OutputPort<float>();

        [ScriptPort("Y", "The Y Coordinate")]
        private readonly OutputPort<float> outY = new OutputPort<float>();

        #endregion

        public CoordinateScanScriptEvent()
        {

        }

        #region ScriptEvent Interface

        /// <summary>
        /// Label built from node name, ID, stage and the owning script, or the library when the
        /// stage has no script, e.g. "Coordinate Scan Event (NodeID: 7) in stage Intro, script
        /// Main".
        /// </summary>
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

        protected override void OnInit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                // Emptied before subscribing, so nothing left from an earlier run can fire.
                lock (scanQueue)
                    scanQueue.Clear();

                CoordinateEventManager.SubscribeReadEvents(this);
            }

            base.OnInit(stage);
        }

        protected override void OnDeinit(bool stage)
        {
            // Make sure we don't have any old data.
            if (stage)
            {
                CoordinateEventManager.UnsubscribeReadEvents(this);

                lock (scanQueue)
                    scanQueue.Clear();
            }

            base.OnDeinit(stage);
        }

        /// <summary>
        /// One coordinate per call and none while the previous event still runs, so five queued
        /// scans need at least five updates to drain.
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
                    // Outputs are written before OnEventOccured so nodes triggered by the event
                    // read this coordinate.
                    var coord = scanQueue.Dequeue();
                    outX.Value = coord.x;
                    outY.Value = coord.y;

                    OnEventOccured();
                }
            }
        }
        #endregion

        #region ICoordinateEventReceiver Interface

        /// <summary>
        /// Gives consumeEvent the consumeEvents value only when the coordinate was queued; every
        /// rejected scan is reported as not consumed.
        /// </summary>
        public void OnCoordinateScanned(CoordinateEventData coordinateData, out bool consumeEvent)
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
            // A null variable means no enable control, so the scan is accepted.
            if (enabled == null || enabled.Value)
            {
                lock (scanQueue)
                {
                    // Without the queue the newest scan replaces any pending one: three scans
                    // before the next Update leave only the third.
                    if (!useQueueVal)
                        scanQueue.Clear();
                    scanQueue.Enqueue(coordinateData);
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
        /// Shared by the receiver callback and Update, so every access takes a lock on this object.
        /// </summary>
        private readonly Queue<CoordinateEventData> scanQueue = new Queue<CoordinateEventData>();
        #endregion
    }
}
