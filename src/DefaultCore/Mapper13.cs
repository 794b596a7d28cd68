/*
 * Writes at $8000 or above choose the 4 KB CHR bank for the upper half; the lower half keeps the
 * first 4 KB.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper13 : Mapper
    {
        public Mapper13(Core core) : base(core){}

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                Switch4kChr(data,1);
            }
        }

        public override void Reset()
        {
            base.Reset();
            Switch4kChr(0,0);
            Switch8kChr(0);
        }
  }
}
