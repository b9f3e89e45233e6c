namespace Toys
{
    /// <summary>
    /// Receives the toys read, through ToyEventManager.
    /// </summary>
    public interface IToyEventReceiver
    {
        /// <summary>
        /// Names the receiver in the manager's diagnostics.
        /// </summary>
        string ReceiverName { get; }

        /// <summary>
        /// Called with each toy read; setting consumeEvent keeps it from the receivers after this
        /// one.
        /// </summary>
        void OnToyRead(ToyEventData toyData, out bool consumeEvent);
    }
}
