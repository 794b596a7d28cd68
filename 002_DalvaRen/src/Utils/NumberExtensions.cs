namespace DalvaRen.Utils
{
    public static class NumberExtensions
    {
        /// <summary>
        /// Bit 0 is the lowest bit.
        /// </summary>
        public static bool Bit(this byte value, int bit)
        {
            return ((value >> bit) & 1) != 0;
        }
    }
}
