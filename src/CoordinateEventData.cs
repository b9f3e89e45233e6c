namespace Toys
{
    /// <summary>
    /// One coordinate read by the visual scanner.
    /// </summary>
    public struct CoordinateEventData
    {
        public float x;
        public float y;
    }
}
