/*
 * CNROM-style banking. Any write at 0x8000 or above selects one of four 8 KB CHR banks from the
 * two low data bits, and PRG stays on the 32 KB bank mapped at reset.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper3 : Mapper
    {
        //CNROM
        public Mapper3(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                Switch8kChr(data & 0x3);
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
