/*
 * Switches the lower 16 KB PRG slot with writes to 0xC000-0xFFFF and sets the one-screen base with
 * writes to 0x9000-0x9FFF. The last 16 KB bank stays fixed in the upper slot.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper71 : Mapper
    {
        public Mapper71(Core core) : base(core)
        {
            // Mirroring starts as one-screen here; this class changes the base only on writes in
            // 0x9000-0x9FFF.
            cartrige.mirroring = MIRRORING.ONE_SCREEN;
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000)
            {
                // Only the top four address bits matter; writes in regions such as 0x8000 or
                // 0xA000 match no case and are ignored.
                switch (address & 0xF000)
                {
                    case 0xc000:
                    case 0xd000:
                    case 0xe000:
                    case 0xf000:
                        Switch16kPrg(data, 0);
                        break;

                    case 0x9000:
                        cartrige.mirroring = MIRRORING.ONE_SCREEN;
                        
                        // As in Mapper7, bit 4 set gives 0x2400.
                        if ((data & 0x10) != 0)
                        {
                            cartrige.mirroringBase = 0x2400;
                        }
                        else
                        {
                            cartrige.mirroringBase = 0x2000;
                        }
                        break;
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
