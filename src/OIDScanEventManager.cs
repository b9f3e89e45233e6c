using System.Collections.Generic;

namespace Toys
{
    /// <summary>
    /// Hands the OIDs the visual scanner reads to the subscribed receivers, and maps OIDs to IDs.
    /// </summary>
    public static class OIDScanEventManager
    {
        #region Subscriptions

        public static void SubscribeReadEvents(IOIDEventReceiver receiver)
        {
            receivers.Add(receiver);
        }

        public static void UnsubscribeReadEvents(IOIDEventReceiver receiver)
        {
            receivers.Remove(receiver);
        }
        #endregion

        #region Mapping

        public static void RegisterMappedOID(OIDTypes type, uint oid, uint mappedID)
        {
            RegisterMappedOIDRegion(type, oid, oid, mappedID);
        }

        /// <summary>
        /// Maps oidStart through oidEnd, both included, to consecutive IDs from mappedIDStart; an
        /// end before the start maps nothing.
        /// </summary>
        public static void RegisterMappedOIDRegion(OIDTypes type, uint oidStart, uint oidEnd, uint mappedIDStart)
        {
            lock (regions)
                regions.Add(new MappedRegion { type = type, oidStart = oidStart, oidEnd = oidEnd, mappedIDStart = mappedIDStart });
        }

        public static void ClearMappedOIDs()
        {
            lock (regions)
                regions.Clear();
        }
        #endregion

        #region Scanner Interface

        /// <summary>
        /// Called by the scanner with each OID read: hands on the raw scan, then its mapped ID if
        /// it has one, each until a receiver consumes it.
        /// </summary>
        public static void OnOIDScanned(OIDEventData oidData)
        {
            receivers.Dispatch(receiver =>
            {
                receiver.OnOIDScanned(oidData, out bool consumeEvent);
                return consumeEvent;
            }, string.Format("OID {0} {1}", oidData.type, oidData.oid));

            if (!TryGetMappedID(oidData.type, oidData.oid, out uint mappedID))
                return;

            receivers.Dispatch(receiver =>
            {
                receiver.OnMappedOIDScan(mappedID, out bool consumeEvent);
                return consumeEvent;
            }, string.Format("Mapped ID {0}", mappedID));
        }
        #endregion

        #region Privates

        /// <summary>
        /// Looks from the latest registration back, so a later one wins.
        /// </summary>
        private static bool TryGetMappedID(OIDTypes type, uint oid, out uint mappedID)
        {
            lock (regions)
            {
                for (int id = regions.Count - 1; id >= 0; --id)
                {
                    var region = regions[id];
                    if (region.type == type && oid >= region.oidStart && oid <= region.oidEnd)
                    {
                        mappedID = region.mappedIDStart + (oid - region.oidStart);
                        return true;
                    }
                }
            }

            mappedID = 0;
            return false;
        }

        private struct MappedRegion
        {
            public OIDTypes type;
            public uint oidStart;
            public uint oidEnd;
            public uint mappedIDStart;
        }

        private static readonly EventReceiverList<IOIDEventReceiver> receivers =
            new EventReceiverList<IOIDEventReceiver>(receiver => receiver.ReceiverName);
        private static readonly List<MappedRegion> regions = new List<MappedRegion>();
        #endregion
    }
}
