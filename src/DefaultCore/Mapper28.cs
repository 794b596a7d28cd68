/*
 * Multicart banking through a register index and a data port. Writes to 0x5000-0x5FFF choose a
 * register, and each write at 0x8000 or above goes to the register picked by bits 7 and 0 of that
 * index. Process stores the CHR bank, inner PRG bank, mode or outer bank. It then calls Sync,
 * which combines the outer and inner banks according to the mode and maps both 16 KB PRG slots and
 * the 8 KB CHR bank. Mirror and SyncMirror keep mirroring in step with mode bits 0 and 1. prglo
 * and prghi are not saved; LoadState rebuilds them through Sync.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper28 : Mapper
    {
        //Action 53
        int reg, chr, prg, mode, outer;
        int prglo;
        int prghi;


        public Mapper28(Core core) : base(core) { }

        public override void Reset()
        {
            // With mode 0, as it is after construction, Sync maps 16 KB banks 126 and 127, the
            // last 32 KB.
            outer = 0x3f;
            prg = 0xf;
            Sync();

        }

        void Sync()
        {
            // outer << 1 is the first 16 KB bank of the outer 32 KB block. Mode bits 4 and 5
            // decide how many low bits of it (0 to 3) the inner prg value replaces, widening the
            // span from 32 KB up to 256 KB.
            int bank = outer << 1;

            switch (mode & 0x3C)
            {
                // When mode bit 3 is clear, both halves move together as one 32 KB bank, and bit 2
                // makes no difference.
                case 0x00:
                case 0x04:
                    prglo = bank;
                    prghi = bank | 1;
                    break;
                case 0x10:
                case 0x14:
                    prglo = (bank & ~0x02) | ((prg << 1) & 0x02);
                    prghi = (bank & ~0x02) | ((prg << 1) & 0x02) | 1;
                    break;
                case 0x20:
                case 0x24:
                    prglo = (bank & ~0x06) | ((prg << 1) & 0x06);
                    prghi = (bank & ~0x06) | ((prg << 1) & 0x06) | 1;
                    break;
                case 0x30:
                case 0x34:
                    prglo = (bank & ~0x0E) | ((prg << 1) & 0x0E);
                    prghi = (bank & ~0x0E) | ((prg << 1) & 0x0E) | 1;
                    break;
                // The 0x08 group keeps 0x8000 on the first bank of the block and switches 0xC000;
                // the 0x0C group reverses this. Example: outer 3 (bank 6), mode 0x2C and prg 5
                // give prglo (6 & ~6) | 5 = 5 and prghi 7.
                case 0x08:
                    prglo = bank;
                    prghi = bank | (prg & 0x01);
                    break;
                case 0x18:
                    prglo = bank;
                    prghi = (bank & ~0x02) | (prg & 0x03);
                    break;
                case 0x28:
                    prglo = bank;
                    prghi = (bank & ~0x06) | (prg & 0x07);
                    break;
                case 0x38:
                    prglo = bank;
                    prghi = (bank & ~0x0E) | (prg & 0x0F);
                    break;
                case 0x0C:
                    prglo = bank | (prg & 0x01);
                    prghi = bank | 1;
                    break;
                case 0x1C:
                    prglo = (bank & ~0x02) | (prg & 0x03);
                    prghi = bank | 1;
                    break;
                case 0x2C:
                    prglo = (bank & ~0x06) | (prg & 0x07);
                    prghi = bank | 1;
                    break;
                case 0x3C:
                    prglo = (bank & ~0x0E) | (prg & 0x0F);
                    prghi = bank | 1;
                    break;
            }

            Switch16kPrg(prglo, 0);
            Switch16kPrg(prghi, 1);
            Switch8kChr(chr);
        }

        void Mirror(byte value)
        {
            // Value bit 4 picks the nametable only in one-screen modes (mode bit 1 clear). In
            // vertical or horizontal mode, data writes leave mirroring alone.
            if ((mode & 0x02) == 0)
            {
                mode &= 0xFE;
                mode |= (value >> 4) & 0x01;
            }
            SyncMirror();
        }

        void SyncMirror()
        {
            switch (mode & 0x03)
            {
                case 0:
                    cartrige.mirroring = MIRRORING.ONE_SCREEN;
                    cartrige.mirroringBase = 0x2000;
                    break;
                case 1:
                    cartrige.mirroring = MIRRORING.ONE_SCREEN;
                    cartrige.mirroringBase = 0x2400;
                    break;
                case 2:
                    cartrige.mirroring = MIRRORING.VERTICAL;
                    break;
                case 3:
                    cartrige.mirroring = MIRRORING.HORIZONTAL;
                    break;
            }
        }

        public override void WritePrg(ushort addr, byte value)
        {
            if ((addr & 0xF000) == 0x5000)
            {
                // The whole byte is kept, but only bits 7 and 0 matter to Process.
                reg = value;
            }
            else if ((addr & 0x8000) == 0x8000)
            {
                Process(reg, value);
            }
        }
        public void Process(int addr, byte value)
        {
            // 0x00 selects CHR, 0x01 the inner PRG bank, 0x80 the mode and 0x81 the outer bank.
            switch (reg & 0x81)
            {
                case 0x00:
                    // CHR and inner PRG writes also carry the one-screen select in bit 4.
                    chr = value & 3;
                    Mirror(value);
                    Sync();
                    break;
                case 0x01:
                    prg = value & 0x0f;
                    Mirror(value);
                    Sync();
                    break;
                case 0x80:
                    mode = value & 0x3f;
                    SyncMirror();
                    Sync();
                    break;
                case 0x81:
                    outer = value & 0x3f;
                    Sync();
                    break;
            }
        }
        /// <summary>
        /// The order must match LoadState, which reads five Int32 values in this sequence.
        /// </summary>
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(reg);
            writer.Write(chr);
            writer.Write(prg);
            writer.Write(mode);
            writer.Write(outer);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            reg = reader.ReadInt32();
            chr = reader.ReadInt32();
            prg = reader.ReadInt32();
            mode = reader.ReadInt32();
            outer = reader.ReadInt32();
            Sync();

        }

    }
}
