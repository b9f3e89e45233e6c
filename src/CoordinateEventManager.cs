/*
 * Passes each coordinate scan to the subscribed ICoordinateEventReceiver instances in subscription
 * order, through a shared EventReceiverList, until one sets consumeEvent. Subscribing and
 * unsubscribing only change that list. The traced scan text uses invariant culture, so x 1.5 and y
 * -2 read "Coordinate 1.5 -2" on any system.
 */
using System.Globalization;

namespace Toys
{
    /// <summary>
    /// Hands the coordinates the visual scanner reads to the subscribed receivers.
    /// </summary>
    public static class CoordinateEventManager
    {
        #region Subscriptions

        public static void SubscribeReadEvents(ICoordinateEventReceiver receiver)
        {
            receivers.Add(receiver);
        }

        public static void UnsubscribeReadEvents(ICoordinateEventReceiver receiver)
        {
            receivers.Remove(receiver);
        }
        #endregion

        #region Scanner Interface

        /// <summary>
        /// Called by the scanner with each coordinate read.
        /// </summary>
        public static void OnCoordinateScanned(CoordinateEventData coordinateData)
        {
            receivers.Dispatch(receiver =>
            {
                receiver.OnCoordinateScanned(coordinateData, out bool consumeEvent);
                // The out flag becomes the handler's result, which tells Dispatch to stop and
                // trace this receiver.
                return consumeEvent;
            }, string.Format(CultureInfo.InvariantCulture, "Coordinate {0} {1}", coordinateData.x, coordinateData.y));
        }
        #endregion

        #region Privates

        private static readonly EventReceiverList<ICoordinateEventReceiver> receivers =
            new EventReceiverList<ICoordinateEventReceiver>(receiver => receiver.ReceiverName);
        #endregion
    }
}
