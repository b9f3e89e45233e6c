namespace Toys
{
    /// <summary>
    /// One OID read by the visual scanner.
    /// </summary>
    public struct OIDEventData
    {
        public OIDTypes type;
        public uint oid;
    }
}
