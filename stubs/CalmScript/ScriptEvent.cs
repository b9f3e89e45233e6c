// Stand-in for the CalmScript runtime: a node that starts a flow when its event occurs.
namespace CalmScript
{
    /// <summary>
    /// An event, busy from the time it occurs until the host ends its flow.
    /// </summary>
    public abstract class ScriptEvent : ScriptNode
    {
        /// <summary>
        /// True while the flow the event started runs.
        /// </summary>
        public bool IsBusy
        {
            get { return isBusy; }
        }

        /// <summary>
        /// How many times the event occurred.
        /// </summary>
        public int TimesFired { get; private set; }

        /// <summary>
        /// Ends the flow the event started, so it may occur again.
        /// </summary>
        public void EndFlow()
        {
            isBusy = false;
        }

        protected void OnEventOccured()
        {
            TimesFired++;
            isBusy = true;
        }

        // Read from the scanners' threads too.
        private volatile bool isBusy;
    }
}
