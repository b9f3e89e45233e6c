namespace Toys
{
    /// <summary>
    /// The kinds of toy the NFC reader reports.
    /// </summary>
    public enum ToyType
    {
        Figure,
        Vehicle,
        Card
    }
}
