/*
 * Reads single bits of bytes, and rotates longs through their unsigned value so the sign bit wraps
 * like any other bit.
 */
namespace DalvaRen.Utils
{
    public static class NumberExtensions
    {
        /// <summary>
        /// Bit 0 is the lowest bit.
        /// </summary>
        public static bool Bit(this byte value, int bit)
        {
            // Bits 8 to 31 read false. C# masks an int shift count to 5 bits, so asking for bit 33
            // reads bit 1.
            return ((value >> bit) & 1) != 0;
        }

        public static long RotateRight(this long value, int bits)
        {
            return (long)System.Numerics.BitOperations.RotateRight((ulong)value, bits);
        }

        public static long RotateLeft(this long value, int bits)
        {
            return (long)System.Numerics.BitOperations.RotateLeft((ulong)value, bits);
        }
    }
}
