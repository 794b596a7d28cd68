/*
 * Each write at 0x8000 or above sets the 16 KB PRG bank at 0x8000 from bits 0 to 4, the 8 KB CHR
 * bank from bits 5 and 6, and, in one-screen mode, the nametable from bit 7. The constructor turns
 * a four-screen setting into one-screen so that bit 7 has effect. Example: 0xA3 selects PRG 3, CHR
 * 1 and nametable 0x2400.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper30 : Mapper
    {
        public Mapper30(Core core) : base(core)
        {
            if (cartrige.mirroring == MIRRORING.FOUR_SCREEN)
                cartrige.mirroring = MIRRORING.ONE_SCREEN;
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000)
            {
                Switch16kPrg(data & 0x1F, 0);
                Switch8kChr((data >> 5) & 3);

                if (cartrige.mirroring == MIRRORING.ONE_SCREEN)
                {
                    cartrige.mirroringBase = (data & 0x80) != 0 ? 0x2400 : 0x2000;
                }
            }
        }
        public override void Reset()
        {
            base.Reset();
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);
        }
    }
}
