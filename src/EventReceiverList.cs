using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace Toys
{
    /// <summary>
    /// The receivers a manager hands its scans to, in the order they subscribed.
    /// </summary>
    internal sealed class EventReceiverList<TReceiver>
    {
        public EventReceiverList(Func<TReceiver, string> receiverName)
        {
            this.receiverName = receiverName;
        }

        public void Add(TReceiver receiver)
        {
            lock (receivers)
                receivers.Add(receiver);
        }

        public void Remove(TReceiver receiver)
        {
            lock (receivers)
                receivers.Remove(receiver);
        }

        /// <summary>
        /// Hands a scan to each receiver until one consumes it, as handle returns.
        /// </summary>
        public void Dispatch(Func<TReceiver, bool> handle, string scan)
        {
            // Scans come on the reader's thread while nodes subscribe on the update thread, so
            // the receivers are called on a copy.
            TReceiver[] current;
            lock (receivers)
                current = receivers.ToArray();

            foreach (var receiver in current)
            {
                if (handle(receiver))
                {
                    Trace.WriteLine(string.Format("{0} consumed by {1}", scan, receiverName(receiver)));
                    return;
                }
            }
        }

        private readonly List<TReceiver> receivers = new List<TReceiver>();
        private readonly Func<TReceiver, string> receiverName;
    }
}
