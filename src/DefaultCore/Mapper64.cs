/*
 * Maps PRG and CHR banks through a command register at 0x8000 and a data register at 0x8001, and
 * sets mirroring through 0xA000. A write to 0x8000 stores the command number and two mode bits.
 * Each later write to 0x8001 uses the low four bits of that command to choose which bank slot the
 * data fills, and the mode bits swap which slots are used. Reset puts every PRG slot on the
 * highest 8 KB bank and CHR on bank 0, and the three stored bytes are saved after the base state.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper64 : Mapper
    {
        public Mapper64(Core core) : base(core)
        {
        }

        /// <summary>
        /// The last byte written to 0x8000; only its low four bits choose the 0x8001 target, and it
        /// stays in force for any number of following data writes.
        /// </summary>
        private byte command_number;
        /// <summary>
        /// Bit 6 of the command byte kept in place, so it is 0x00 or 0x40; when nonzero, commands
        /// 6, 7 and 15 swap their PRG slots.
        /// </summary>
        private byte prg_address_select;
        /// <summary>
        /// Bit 7 kept in place, so it is 0x00 or 0x80; when nonzero, 2 KB commands use slots 2 and
        /// 3 instead of 0 and 1, and 1 KB commands 2 to 5 use slots 0 to 3 instead of 4 to 7.
        /// </summary>
        private byte chr_address_select;

        public override void WritePrg(ushort address, byte data)
        {
            if (address == 0x8000)
            {
                command_number = data;
                prg_address_select = (byte)(data & 0x40);
                chr_address_select = (byte)(data & 0x80);
            }
            else if (address == 0x8001)
            {
                if ((command_number & 0x0F) == 0x00)
                {
                    // Commands 0 and 1 take a 1 KB bank number: the low bit is cleared and the
                    // shift halves the result into a 2 KB bank, so 5 becomes 4 and then 2.
                    data = (byte)(data - data % 2);
                    if (chr_address_select == 0x00)
                    {
                        Switch2kChr((byte)(data >> 1), 0);
                    }
                    else
                    {
                        Switch2kChr((byte)(data >> 1), 2);
                    }
                }
                else if ((command_number & 0x0F) == 0x01)
                {
                    data = (byte)(data - data % 2);
                    if (chr_address_select == 0x00)
                    {
                        Switch2kChr((byte)(data >> 1), 1);
                    }
                    else
                    {
                        Switch2kChr((byte)(data >> 1), 3);
                    }
                }
                else if ((command_number & 0x0F) == 0x02)
                {
                    if (chr_address_select == 0x00)
                    {
                        Switch1kChr(data, 4);
                    }
                    else
                    {
                        Switch1kChr(data, 0);
                    }
                }
                else if ((command_number & 0x0F) == 0x03)
                {
                    if (chr_address_select == 0x00)
                    {
                        Switch1kChr(data, 5);
                    }
                    else
                    {
                        Switch1kChr(data, 1);
                    }
                }
                else if ((command_number & 0x0F) == 0x04)
                {
                    if (chr_address_select == 0x00)
                    {
                        Switch1kChr(data, 6);
                    }
                    else
                    {
                        Switch1kChr(data, 2);
                    }
                }
                else if ((command_number & 0x0F) == 0x05)
                {
                    if (chr_address_select == 0x00)
                    {
                        Switch1kChr(data, 7);
                    }
                    else
                    {
                        Switch1kChr(data, 3);
                    }
                }
                else if ((command_number & 0x0F) == 0x06)
                {
                    // Command 6 fills PRG slot 0, or slot 1 when the PRG select bit is set;
                    // command 7 below uses slots 1 and 2 in the same way.
                    if (prg_address_select == 0x00)
                    {
                        Switch8kPrg(data, 0);
                    }
                    else
                    {
                        Switch8kPrg(data, 1);
                    }
                }
                else if ((command_number & 0x0F) == 0x07)
                {
                    if (prg_address_select == 0x00)
                    {
                        Switch8kPrg(data, 1);
                    }
                    else
                    {
                        Switch8kPrg(data, 2);
                    }
                }
                else if ((command_number & 0x0F) == 0x08)
                {
                    // Commands 8 and 9 fill 1 KB slots 1 and 3 whatever the CHR select bit holds.
                    Switch1kChr(data, 1);
                }
                else if ((command_number & 0x0F) == 0x09)
                {
                    Switch1kChr(data, 3);
                }
                else if ((command_number & 0x0F) == 0x0F)
                {
                    // Command 15 fills PRG slot 2, or slot 0 when the PRG select bit is set;
                    // commands 10 to 14 match no branch and change nothing.
                    if (prg_address_select == 0x00)
                    {
                        Switch8kPrg(data, 2);
                    }
                    else
                    {
                        Switch8kPrg(data, 0);
                    }
                }
            }
            else if (address == 0xA000)
            {
                // Bit 0 set selects horizontal mirroring and clear selects vertical; all other
                // bits are ignored.
                if ((data & 0x01) == 0x01)
                {
                    cartrige.mirroring = MIRRORING.HORIZONTAL;
                }
                else
                {
                    cartrige.mirroring = MIRRORING.VERTICAL;
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            // Doubling the page count gives the number of 8 KB banks, so this index is the highest
            // bank; all four slots start on it until commands 6, 7 and 15 change them.
            Switch8kPrg(cartrige.prg_rom_pages * 2 - 1, 0);
            Switch8kPrg(cartrige.prg_rom_pages * 2 - 1, 1);
            Switch8kPrg(cartrige.prg_rom_pages * 2 - 1, 2);
            Switch8kPrg(cartrige.prg_rom_pages * 2 - 1, 3);
            Switch8kChr(0);
        }

        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            // Written after the base state in this order; LoadState reads the same three bytes
            // back in the same order.
            writer.Write(command_number);
            writer.Write(prg_address_select);
            writer.Write(chr_address_select);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            command_number = reader.ReadByte();
            prg_address_select = reader.ReadByte();
            chr_address_select = reader.ReadByte();
        }
    }
}
