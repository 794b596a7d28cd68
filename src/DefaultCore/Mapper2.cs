/*
 * UNROM-style banking. Any write at 0x8000 or above selects the 16 KB PRG bank at 0x8000 using the
 * whole data byte. Reset fixes the last 16 KB bank at 0xC000 and CHR bank 0.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper2 : Mapper
    {
        //UNROM
        public Mapper2(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                Switch16kPrg(data, 0);
            }
        }
        public override void Reset()
        {
            base.Reset();
            Switch16kPrg(0, 0);
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);

        }
    }
}
