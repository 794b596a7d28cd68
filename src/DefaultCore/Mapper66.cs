/*
 * Maps banks from one write anywhere from 0x8000 up: bits 4-5 pick a 32 KB PRG bank and bits 0-1
 * an 8 KB CHR bank, so 0x21 gives PRG 2 and CHR 1.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper66 : Mapper
    {
        public Mapper66(Core core) : base(core)
        {
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xffff)
            {
                Switch32kPrg((data >> 4) & 0x03);
                Switch8kChr((data >> 0) & 0x03);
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
