/*
 * Selects an 8 KB CHR bank from writes whose address has bits 13 and 14 set, such as
 * 0x6000-0x7FFF.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper87 : Mapper
    {
        public Mapper87(Core core) : base(core)
        {
        }

        public override void WritePrg(ushort address, byte data)
        {
            if ((address & 0x6000) == 0x6000)
            {
                // Swaps the two low data bits, so 1 selects bank 2 and 2 selects bank 1.
                Switch8kChr(((data & 1) << 1) | ((data & 2) >> 1));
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
