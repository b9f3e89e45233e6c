namespace Toys
{
    /// <summary>
    /// Hands the toys the NFC reader reads to the subscribed receivers.
    /// </summary>
    public static class ToyEventManager
    {
        #region Subscriptions

        public static void SubscribeReadEvents(IToyEventReceiver receiver)
        {
            receivers.Add(receiver);
        }

        public static void UnsubscribeReadEvents(IToyEventReceiver receiver)
        {
            receivers.Remove(receiver);
        }
        #endregion

        #region Reader Interface

        /// <summary>
        /// Called by the reader with each toy read.
        /// </summary>
        public static void OnToyRead(ToyEventData toyData)
        {
            receivers.Dispatch(receiver =>
            {
                receiver.OnToyRead(toyData, out bool consumeEvent);
                return consumeEvent;
            }, string.Format("Toy {0} {1}", toyData.type, toyData.code));
        }
        #endregion

        #region Privates

        private static readonly EventReceiverList<IToyEventReceiver> receivers =
            new EventReceiverList<IToyEventReceiver>(receiver => receiver.ReceiverName);
        #endregion
    }
}
