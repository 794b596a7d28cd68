/*
 * Switches CHR through latches: each 4 KB CHR half holds two bank numbers, and a PPU read of
 * certain tile addresses flips a latch that chooses which number is mapped. Register writes at
 * 0xA000-0xFFFF set the switchable 8 KB PRG bank, the four CHR bank numbers and mirroring. The
 * other three PRG slots stay on the top banks. Reset starts both latches at 1.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper9 : Mapper
    {
        public Mapper9(Core core) : base(core)
        {
            // Folds the fixed bank numbers 253-255 onto the cartridge's 8 KB banks.
            prg_bank_mask_8k = cartrige.prg_rom_pages * 2 - 1;
        }

        /// <summary>
        /// Latch state for each CHR half, 0 or 1, used as an index into latch0Data or latch1Data;
        /// each entry is a 4 KB bank number.
        /// </summary>
        public byte latch1, latch0;
        public int[] latch1Data = new int[2], latch0Data = new int[2];
        byte prgReg;
        int prg_bank_mask_8k;

        public override void ReadChr(ushort address, out long data)
        {
            // The byte comes from the current mapping first, so the fetch that trips a latch still
            // returns data from the old bank; the new bank applies to later reads.
            base.ReadChr(address, out data);

            if (address == 0x0FD8)
            {
                latch0 = 0; Switch4kChr(latch0Data[latch0], 0);
            }
            else if (address == 0x0FE8)
            {
                latch0 = 1; Switch4kChr(latch0Data[latch0], 0);
            }

            // The lower half reacts only to exactly 0x0FD8 or 0x0FE8, while the upper half reacts
            // to the eight-byte ranges 0x1FD8-0x1FDF and 0x1FE8-0x1FEF.
            if (address >= 0x1FD8 && address <= 0x1FDF)
            {
                latch1 = 0; Switch4kChr(latch1Data[latch1], 1);
            }
            else if (address >= 0x1FE8 && address <= 0x1FEF)
            {
                latch1 = 1; Switch4kChr(latch1Data[latch1], 1);
            }
        }

        public override void WritePrg(ushort address, byte data)
        {
            // The top nibble of the address names the register: 0xA is PRG, 0xB-0xC the lower CHR
            // pair, 0xD-0xE the upper pair and 0xF mirroring; addresses below 0xA000 are ignored.
            int reg = address >> 12;

            if (reg == 0xA)
            {
                prgReg = data;
                SyncPRG();
                return;
            }
            if (reg == 0xB)
            {
                // Masked to 0-31. The slot is reloaded from the entry the latch currently selects,
                // so writing the inactive entry leaves the visible bank unchanged.
                latch0Data[0] = data & 31;
                Switch4kChr(latch0Data[latch0], 0);
                return;
            }
            if (reg == 0xC)
            {
                latch0Data[1] = data & 31;
                Switch4kChr(latch0Data[latch0], 0);
                return;
            }
            if (reg == 0xD)
            {
                latch1Data[0] = data & 31;
                Switch4kChr(latch1Data[latch1], 1);
                return;
            }
            if (reg == 0xE)
            {
                latch1Data[1] = data & 31;
                Switch4kChr(latch1Data[latch1], 1);
                return;
            }
            if (reg == 0xF)
            {
                if ((data & 1) == 1)
                { cartrige.mirroring = MIRRORING.HORIZONTAL; }
                else
                { cartrige.mirroring = MIRRORING.VERTICAL; }
                return;
            }
        }
        private void SyncPRG()
        {
            Switch8kPrg(prgReg, 0);
            // With 16 banks of 8 KB the mask is 15, so 253, 254 and 255 become 13, 14 and 15, the
            // last three banks.
            Switch8kPrg(253 & prg_bank_mask_8k, 1);
            Switch8kPrg(254 & prg_bank_mask_8k, 2);
            Switch8kPrg(255 & prg_bank_mask_8k, 3);
        }

        public override void Reset()
        {
            base.Reset();
            prgReg = 0;
            latch0 = 1;
            latch1 = 1;
            SyncPRG();
            Switch8kChr(0);
        }

        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(prgReg);
            writer.Write(latch0Data[0]);
            writer.Write(latch0Data[1]);
            writer.Write(latch1Data[0]);
            writer.Write(latch1Data[1]);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            prgReg = reader.ReadByte();
            latch0Data[0] = reader.ReadInt32();
            latch0Data[1] = reader.ReadInt32();
            latch1Data[0] = reader.ReadInt32();
            latch1Data[1] = reader.ReadInt32();
            // Fields are read in SaveState's order, and then the PRG slots are rebuilt from the
            // restored prgReg.
            SyncPRG();
        }

    }
}
