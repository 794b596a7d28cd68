/*
 * Emulates part of a mapper whose PRG and CHR windows change size. 0x5100 and 0x5101 set the PRG
 * and CHR modes, and the bank registers from 0x5114 to 0x512B map banks according to the mode in
 * force when they are written. Bank values are not kept, so changing a mode remaps nothing until
 * the registers are written again. Reset fills every PRG slot with the last 8 KB bank, and the
 * save routines store the modes and the split fields.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper5 : Mapper
    {
        // prg_bank_size and chr_bank_size determine how to swap banks
        //
        // $00 - one 32k bank   at $8000
        // $01 - two 16k banks  at $8000 & $C000
        // $02 - one 16k bank   at $8000 and two 8k banks at $C000 & $E000
        // $03 - four 8k banks  at $8000, $A000, $C000 & $E000
        //
        // $00 - one 8k bank    at $0000
        // $01 - two 4k banks   at $0000 & $1000
        // $02 - four 2k banks  at $0000, $0800, $1000 & $1800
        // $03 - eight 1k banks at $0000, $0400, etc.

        private byte prg_bank_size, chr_bank_size;

        //scanline splitting
        private int scanline_split;
        private bool split_irq_enabled;

        public Mapper5(Core core) : base(core) { }
        /// <summary>
        /// Registers are matched by exact address; any other address falls to default and is
        /// ignored.
        /// </summary>
        public override void WritePrg(ushort address, byte data)
        {
            switch (address)
            {
                //prg bank size select
                case 0x5100:
                    prg_bank_size = (byte)(data & 0x3);
                    break;
                //chr bank size select
                case 0x5101:
                    chr_bank_size = (byte)(data & 0x3);
                    break;

                //$0000-$03FF
                case 0x5120:
                    // In 1 KB mode each of 0x5120-0x5127 owns one slot. Larger modes use only the
                    // register at the end of each larger window, for example 0x5123 for 2 KB slot
                    // 1 or 4 KB slot 0. Writes to the other registers are dropped in those modes.
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 0);
                    }
                    break;
                //$0400-$07FF or $0000-$07FF
                case 0x5121:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 1);
                    } else if (chr_bank_size == 0x2) {
                        // Bank numbers arrive in 1 KB units and are shifted to the window size.
                        // Example: data 0x0E gives 2 KB bank 7, 4 KB bank 3 or 8 KB bank 1.
                        Switch2kChr(data >> 1, 0);
                    }
                    break;
                //$0800-$0BFF
                case 0x5122:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 2);
                    }
                    break;
                //$0C00-$0FFF or $0800-$0FFF or $0000-$0FFF
                case 0x5123:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 3);
                    } else if (chr_bank_size == 0x2) {
                        Switch2kChr(data >> 1, 1);
                    } else if (chr_bank_size == 0x1) {
                        Switch4kChr(data >> 2, 0);
                    }
                    break;
                //$1000-$13FF
                case 0x5124:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 4);
                    }
                    break;
                //$1400-$17FF or $1000-$17FF
                case 0x5125:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 5);
                    } else if (chr_bank_size == 0x2) {
                        Switch2kChr(data >> 1, 2);
                    }
                    break;
                //$1800-$1BFF
                case 0x5126:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 6);
                    }
                    break;
                //$1C00-$1FFF or $1800-$1FFF or $1000-$1FFF or $0000-$1FFF
                case 0x5127:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 7);
                    } else if (chr_bank_size == 0x2) {
                        Switch2kChr(data >> 1, 3);
                    } else if (chr_bank_size == 0x1) {
                        Switch4kChr(data >> 2, 1);
                    } else if (chr_bank_size == 0x0)
                        Switch8kChr(data >> 3);
                    break;
                //$0000-$03FF and $1000-$13FF
                case 0x5128:
                    // 0x5128-0x512B write the same bank into both pattern-table halves.
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 0);
                        Switch1kChr(data, 4);
                    }
                    break;
                //$0400-$07FF and $1400-$17FF, or $0000-$07FF and $1000-$17FF
                case 0x5129:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 1);
                        Switch1kChr(data, 5);
                    } else if (chr_bank_size == 0x2) {
                        Switch2kChr(data >> 1, 0);
                        Switch2kChr(data >> 1, 2);
                    }
                    break;
                //$0800-$0BFF and $1800-$1BFF
                case 0x512A:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 2);
                        Switch1kChr(data, 6);
                    }
                    break;
                //$0C00-$0FFF and $1C00-$1FFF, or larger banks
                case 0x512B:
                    if (chr_bank_size == 0x3) {
                        Switch1kChr(data, 3);
                        Switch1kChr(data, 7);
                    } else if (chr_bank_size == 0x2) {
                        Switch2kChr(data >> 1, 1);
                        Switch2kChr(data >> 1, 3);
                    } else if (chr_bank_size == 0x1) {
                        Switch4kChr(data >> 2, 0);
                        Switch4kChr(data >> 2, 1);
                    } else if (chr_bank_size == 0x0)
                        Switch8kChr(data >> 3);
                    break;

                case 0x5114:
                    if (prg_bank_size == 3) {
                        // 8 KB numbers use bits 0 to 6, so up to 128 banks; bit 7 is ignored.
                        Switch8kPrg(data & 0x7F, 0);
                    }
                    break;
                case 0x5115:
                    if (prg_bank_size == 1) {
                        // 16 KB numbers drop bits 0 and 7. Example: 0x85 & 0x7E = 0x04, shifted
                        // right to bank 2.
                        Switch16kPrg((data & 0x7E) >> 1, 0);
                    } else if (prg_bank_size == 2) {
                        Switch16kPrg((data & 0x7E) >> 1, 0);
                    } else if (prg_bank_size == 3) {
                        Switch8kPrg((data & 0x7F) , 1);
                    }
                    break;
                case 0x5116:
                    if (prg_bank_size == 2) {
                        // 0x5116 maps only in the two 8 KB-at-0xC000 modes; modes 0 and 1 ignore
                        // it.
                        Switch8kPrg((data & 0x7F), 2);
                    } else if (prg_bank_size == 3) {
                        Switch8kPrg((data & 0x7F), 2);
                    }
                    break;
                case 0x5117:
                    if (prg_bank_size == 0) {
                        // 32 KB numbers use bits 2 to 6. Example: 0x8D gives 0x0C >> 2 = 3.
                        Switch32kPrg((data & 0x7C) >> 2);
                    } else if (prg_bank_size == 1) {
                        Switch16kPrg((data & 0x7E) >> 1, 1);
                    } else if (prg_bank_size == 2) {
                        Switch8kPrg((data & 0x7F) , 3);
                    } else if (prg_bank_size == 3) {
                        Switch8kPrg((data & 0x7F) , 3);
                    }
                    break;
                default:break;
            }
        }
        public override void Reset()
        {
            base.Reset();
            // The last 8 KB bank fills all four slots until 0x5114-0x5117 are written. Example: 16
            // pages of 16 KB give bank 31.
            Switch8kPrg((cartrige.prg_rom_pages*2)-1, 0);
            Switch8kPrg((cartrige.prg_rom_pages*2)-1, 1);
            Switch8kPrg((cartrige.prg_rom_pages*2)-1, 2);
            Switch8kPrg((cartrige.prg_rom_pages*2)-1, 3);
            split_irq_enabled = false;
            Switch8kChr(0);

        }
        /// <summary>
        /// The field order must match LoadState.
        /// </summary>
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);

            writer.Write(prg_bank_size);
            writer.Write(chr_bank_size);

            writer.Write(scanline_split);
            writer.Write(split_irq_enabled);

        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            prg_bank_size = reader.ReadByte();
            chr_bank_size = reader.ReadByte();
            scanline_split = reader.ReadInt32();
            split_irq_enabled = reader.ReadBoolean();
        }

    }
}
