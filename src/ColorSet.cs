namespace DalvaRen
{
    /// <summary>
    /// A set of the four colours of a palette row, one bit each.
    /// </summary>
    [System.Flags]
    public enum ColorSet
    {
        COLOR0 = 1,
        COLOR1 = 2,
        COLOR2 = 4,
        COLOR3 = 8
    }
}
