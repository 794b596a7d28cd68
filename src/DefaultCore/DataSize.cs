/*
 * Named constants for the byte counts 4096, 256 and 32.
 */
namespace DalvaRen.DefaultCore
{
    public static class DataSize
    {
        public const int _4K = 4096;
        public const int _256B = 256;
        public const int _32B = 32;
    }
}
