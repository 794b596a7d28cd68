/*
 * Multicart banking in which the bank choice comes from the address alone. For writes at 0x8000
 * and up, the data byte is ignored. Address bits pick the CHR bank, a 32 KB bank or a mirrored 16
 * KB bank, and the mirroring. Writes to 0x5800-0x5FFF only store four 4-bit values, chosen by the
 * two low address bits; Reset sets them to 0x0F, and they are saved and loaded with the state.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper225 : Mapper
    {
        private byte reg0 = 0x0F, reg1 = 0x0F, reg2 = 0x0F, reg3 = 0x0F;


        public Mapper225(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                // A14 is the top bank bit for both PRG and CHR.
                int A14 = ((address & 0x4000) == 0x00) ? 0 : 1;
                // Only address bits 7 to 11 survive the shift, giving a 5-bit bank number.
                ushort bank_number = (ushort)((address & 0xFC0) >> 7);
                Switch8kChr(((address & 0x3F) + (A14 << 6)));
                // Example: 0xD0C5 has A14 = 1, bank_number 1 and CHR bank 5 + 64 = 69. Bit 12 is
                // set, so bit 6 (also set) maps 16 KB bank ((1 | 32) << 1) | 1 = 67 into both
                // slots. Bit 13 is clear, so mirroring is vertical.
                if ((address & 0x1000) != 0)
                {
                    if ((address & 0x40) != 0)
                    {
                        // In 16 KB mode the same bank fills both slots; bit 6 picks the upper or
                        // lower half of the 32 KB pair.
                        Switch16kPrg((((bank_number | (A14 << 5)) << 1)) | 1, 0);
                        Switch16kPrg((((bank_number | (A14 << 5)) << 1)) | 1, 1);
                    }
                    else
                    {
                        Switch16kPrg(((bank_number | (A14 << 5)) << 1), 0);
                        Switch16kPrg(((bank_number | (A14 << 5)) << 1), 1);
                    }
                }
                else
                {
                    Switch32kPrg((bank_number | (A14 << 5)));
                }
                cartrige.mirroring = ((address >> 13) & 1) != 0 ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;
            }
            else if (address >= 0x5800 && address <= 0x5FFF)
            {
                switch (address & 0x03)
                {
                    case 0x00:
                        reg0 = (byte)(data & 0x0F);
                        break;
                    case 0x01:
                        reg1 = (byte)(data & 0x0F);
                        break;
                    case 0x02:
                        reg2 = (byte)(data & 0x0F);
                        break;
                    case 0x03:
                        reg3 = (byte)(data & 0x0F);
                        break;
                }
                //exapnsion ic not implemented
            }
        }
        public override void Reset()
        {
            base.Reset();
            Switch32kPrg(0);
            cartrige.mirroring = MIRRORING.VERTICAL;
            Switch8kChr(0);

            reg0 = reg1 = reg2 = reg3 = 0x0F;

        }
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(reg0);
            writer.Write(reg1);
            writer.Write(reg2);
            writer.Write(reg3);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            reg0 = reader.ReadByte();
            reg1 = reader.ReadByte();
            reg2 = reader.ReadByte();
            reg3 = reader.ReadByte();
        }
    }
}
