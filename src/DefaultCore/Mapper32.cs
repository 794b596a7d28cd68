using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper32 : Mapper
    {

        private int switching_mode;

        public Mapper32(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            switch ((address & 0xF000) == 0xB000 ? address & 0xF007 : address & 0xF000)
            {
                case 0x9000:
                    cartrige.mirroring = (data & 0x01) != 0 ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;
                    // Mode 1 sends 0x8000 writes to the third 8 KB slot instead of the first, and
                    // the other of the two holds the second-last bank.
                    switching_mode = (data & 0x02) == 0 ? 0 : 1;
                    Switch8kPrg(cartrige.prg_rom_pages * 2 - 2, switching_mode == 0 ? 2 : 0);
                    break;
                case 0x8000:
                    // The slot targeted depends on the mode in force at the time of the write;
                    // a later mode change maps the second-last bank over it instead of moving it.
                    if (switching_mode == 0) Switch8kPrg(data, 0);
                    else Switch8kPrg(data, 2);
                    break;
                case 0xA000:
                    Switch8kPrg(data, 1);
                    break;
                case 0xB000:
                    Switch1kChr(data, 0);
                    break;
                case 0xB001:
                    Switch1kChr(data, 1);
                    break;
                case 0xB002:
                    Switch1kChr(data, 2);
                    break;
                case 0xB003:
                    Switch1kChr(data, 3);
                    break;
                case 0xB004:
                    Switch1kChr(data, 4);
                    break;
                case 0xB005:
                    Switch1kChr(data, 5);
                    break;
                case 0xB006:
                    Switch1kChr(data, 6);
                    break;
                case 0xB007:
                    Switch1kChr(data, 7);
                    break;
            }
        }
        public override void Reset()
        {
            base.Reset();
            // The lower 16 KB slot starts on bank 1, not 0.
            Switch16kPrg(1, 0);
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);

        }
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(switching_mode);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            switching_mode = reader.ReadInt32();
        }
    }
}
