using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper32 : Mapper
    {

        private int switching_mode;

        public Mapper32(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            switch (address)
            {
                case 0x9FFF:
                    cartrige.mirroring = (data & 0x01) != 0 ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;
                    // Mode 1 sends 0x8FFF writes to the third 8 KB slot instead of the first.
                    switching_mode = (data & 0x02) == 0 ? 0 : 1;
                    break;
                case 0x8FFF:
                    // The slot targeted depends on the mode in force at the time of the write;
                    // later mode changes do not move banks already mapped.
                    if (switching_mode == 0) Switch8kPrg(data, 0);
                    else Switch8kPrg(data, 2);
                    break;
                case 0xAFFF:
                    Switch8kPrg(data, 1);
                    break;
                case 0xBFF0:
                    Switch1kChr(data, 0);
                    break;
                case 0xBFF1:
                    Switch1kChr(data, 1);
                    break;
                case 0xBFF2:
                    Switch1kChr(data, 2);
                    break;
                case 0xBFF3:
                    Switch1kChr(data, 3);
                    break;
                case 0xBFF4:
                    Switch1kChr(data, 4);
                    break;
                case 0xBFF5:
                    Switch1kChr(data, 5);
                    break;
                case 0xBFF6:
                    Switch1kChr(data, 6);
                    break;
                case 0xBFF7:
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
