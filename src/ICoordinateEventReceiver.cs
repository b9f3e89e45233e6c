namespace Toys
{
    /// <summary>
    /// Receives the coordinates scanned, through CoordinateEventManager.
    /// </summary>
    public interface ICoordinateEventReceiver
    {
        /// <summary>
        /// Names the receiver in the manager's diagnostics.
        /// </summary>
        string ReceiverName { get; }

        /// <summary>
        /// Called with each coordinate scanned; setting consumeEvent keeps it from the receivers
        /// after this one.
        /// </summary>
        void OnCoordinateScanned(CoordinateEventData coordinateData, out bool consumeEvent);
    }
}
