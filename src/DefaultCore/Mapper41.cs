/*
 * Multicart banking from writes to 0x6000-0xFFFF. Address bits 0 to 2 select the 32 KB PRG bank
 * and bit 5 the mirroring. The 8 KB CHR bank combines data bits 3 and 4 as its high bits with data
 * bits 0 and 1 as its low bits. The low bits are updated only when address bit 2 is clear.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper41 : Mapper
    {
        //Calitron
        //Caltron 6-in-1
        private byte chr_low, chr_high;
        public Mapper41(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x6000 & address <= 0xFFFF)
            {
                Switch32kPrg(address & 7);
                cartrige.mirroring = ((address & 0x20) != 0) ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;
                // Value bits 3-4 move to bank bits 2-3, above the two low bits.
                chr_high = (byte)(data & 0x18);
                chr_high >>= 1;
                // When address bit 2 is set, the earlier low bits stay. Example: with chr_low 1,
                // data 0x1B at 0x6004 gives CHR bank 0x0C | 1 = 13.
                if ((address & 0x4) == 0)
                    chr_low = (byte)(data & 3);

                Switch8kChr(chr_high | chr_low);
            }
        }
        public override void Reset()
        {
            base.Reset();
            Switch32kPrg(0);
            Switch8kChr(0);

        }
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(chr_low);
            writer.Write(chr_high);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            chr_low = reader.ReadByte();
            chr_high = reader.ReadByte();
        }
    }
}
