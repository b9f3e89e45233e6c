namespace Toys
{
    /// <summary>
    /// The kinds of OID code the visual scanner reports.
    /// </summary>
    public enum OIDTypes
    {
        Standard,
        Extended
    }
}
