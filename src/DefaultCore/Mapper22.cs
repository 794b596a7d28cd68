/*
 * Maps two switchable 8 KB PRG slots, mirroring and eight 1 KB CHR slots. Writes are matched by
 * exact address, so any other address in a range, such as 0x8001, does nothing. CHR bank numbers
 * drop their lowest bit before switching. Reset fixes the last 16 KB bank at 0xC000.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper22 : Mapper
    {
        //Konami VRC2a
        //Twin Bee 3, Gokujou Parodius
        public Mapper22(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            switch (address)
            {
                case 0x8000:
                    Switch8kPrg(data, 0);
                    break;
                case 0x9000:
                    // Bits 0 and 1 choose the layout: 0 is vertical, 1 is horizontal, 2 is
                    // one-screen at 0x2400 and 3 is one-screen at 0x2000.
                    switch (data & 0x03)
                    {
                        case 0:
                            cartrige.mirroring = MIRRORING.VERTICAL;
                            break;
                        case 1:
                            cartrige.mirroring = MIRRORING.HORIZONTAL;
                            break;
                        case 2:
                            cartrige.mirroring = MIRRORING.ONE_SCREEN;
                            cartrige.mirroringBase = 0x2400;
                            break;
                        case 3:
                            cartrige.mirroring = MIRRORING.ONE_SCREEN;
                            cartrige.mirroringBase = 0x2000;
                            break;
                    }
                    break;
                case 0xA000:
                    Switch8kPrg(data, 1);
                    break;
                case 0xB000:
                    // The value is halved before use. Example: data 0x0B selects 1 KB bank 5.
                    Switch1kChr(data >> 1, 0);
                    break;
                case 0xB001:
                    Switch1kChr(data >> 1, 1);
                    break;
                case 0xC000:
                    Switch1kChr(data >> 1, 2);
                    break;
                case 0xC001:
                    Switch1kChr(data >> 1, 3);
                    break;
                case 0xD000:
                    Switch1kChr(data >> 1, 4);
                    break;
                case 0xD001:
                    Switch1kChr(data >> 1, 5);
                    break;
                case 0xE000:
                    Switch1kChr(data >> 1, 6);
                    break;
                case 0xE001:
                    Switch1kChr(data >> 1, 7);
                    break;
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
