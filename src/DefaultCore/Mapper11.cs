/*
 * Any write at $8000 or above sets the 32 KB PRG bank from the low four bits and the 8 KB CHR bank
 * from the high four.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper11 : Mapper
    {
        public Mapper11(Core core) : base(core){}

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                Switch32kPrg(data&0xF);
                Switch8kChr(data>>4);
        }
    }

        public override void Reset()
        {
            base.Reset();
            Switch32kPrg(0);
            Switch8kChr(0);
        }
  }
}
