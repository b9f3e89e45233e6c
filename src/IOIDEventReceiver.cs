namespace Toys
{
    /// <summary>
    /// Receives the OIDs scanned, raw and mapped, through OIDScanEventManager.
    /// </summary>
    public interface IOIDEventReceiver
    {
        /// <summary>
        /// Names the receiver in the manager's diagnostics.
        /// </summary>
        string ReceiverName { get; }

        /// <summary>
        /// Called with each OID scanned; setting consumeEvent keeps it from the receivers after
        /// this one.
        /// </summary>
        void OnOIDScanned(OIDEventData oidData, out bool consumeEvent);

        /// <summary>
        /// Called with the mapped ID of each OID scanned that is mapped; setting consumeEvent keeps
        /// it from the receivers after this one.
        /// </summary>
        void OnMappedOIDScan(uint mappedID, out bool consumeEvent);
    }
}
