namespace Toys
{
    /// <summary>
    /// One toy read by the NFC reader.
    /// </summary>
    public struct ToyEventData
    {
        public ToyType type;
        public ulong code;
    }
}
