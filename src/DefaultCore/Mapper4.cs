/*
 * Emulates a bank-select/data-port mapper with a scanline-style IRQ counter. A write to 0x8000
 * picks which of eight bank values the next 0x8001 write replaces and sets two layout flags.
 * DoCommand stores the value in banks and maps it into the slot the current layout gives it.
 * UpdatePrg and UpdateChr rebuild the whole layout from banks when a flag changes or a state is
 * loaded. TickTimer reloads or decrements the counter and raises the CPU IRQ at zero while it is
 * enabled.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper4 : Mapper
    {
        /// <summary>
        /// Index 0 to 7, from bits 0 to 2 of a 0x8000 write, naming the banks entry that the next
        /// 0x8001 write replaces.
        /// </summary>
        private int bankSelect;
        /// <summary>
        /// 0 puts the switchable bank (entry 6) at 0x8000 and the second-last bank at 0xC000; 1
        /// swaps them.
        /// </summary>
        private int prgConfig;
        /// <summary>
        /// 1 swaps the 2 KB pair and the four 1 KB banks between the 0x0000 and 0x1000 halves.
        /// </summary>
        private int chrConfig;

        private int timer_reload, timer_counter;
        private bool reload_flag;
        private bool timer_irq_enabled;

        /// <summary>
        /// The eight bank values, created in Reset. Reset must run before DoCommand, UpdatePrg,
        /// UpdateChr or LoadState reads them.
        /// </summary>
        byte[] banks;
        
        public Mapper4(Core core) : base(core) { }
        public override void Reset()
        {
            base.Reset();
            bankSelect = 0;
            timer_reload = timer_counter = 255;
            prgConfig = 0;
            chrConfig = 0;
            timer_irq_enabled = false;
            reload_flag = false;
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);
            // The last two entries default to the last two 8 KB banks; for example, 8 pages of 16
            // KB give 14 and 15.
            banks = new byte[] { 0, 2, 4, 5, 6, 7, (byte)((cartrige.prg_rom_pages * 2) - 2), (byte)((cartrige.prg_rom_pages * 2) - 1) };
        }

        void UpdatePrg()
        {
            // Slot 3 (0xE000) is computed from prg_roms_4Kpages, unlike DoCommand, which uses
            // prg_rom_pages * 2 - 1. Keep both in mind when changing either.
            Switch8kPrg((cartrige.prg_roms_4Kpages - 2) >> 1, 3);
            // Entry 7 always goes to 0xA000, whatever prgConfig is.
            Switch8kPrg(banks[7], 1);

            if (prgConfig == 0)
            {
                Switch8kPrg(banks[6], 0);
                Switch8kPrg((cartrige.prg_rom_pages * 2) - 2, 2);
            }
            else
            {
                Switch8kPrg((cartrige.prg_rom_pages * 2) - 2, 0);
                Switch8kPrg(banks[6], 2);
            }

        }
        void UpdateChr()
        {
            // Example: with chrConfig 1, the 2 KB banks land in 2 KB slots 2 and 3
            // (0x1000-0x1FFF), and 4 ^ 4 = 0, so entries 2 to 5 fill 1 KB slots 0 to 3.
            Switch2kChr(banks[0] >> 1, chrConfig * 2);
            Switch2kChr(banks[1] >> 1, 1 + (chrConfig * 2));

            Switch1kChr(banks[2], 4 ^ (4 * chrConfig));
            Switch1kChr(banks[3], 5 ^ (4 * chrConfig));
            Switch1kChr(banks[4], 6 ^ (4 * chrConfig));
            Switch1kChr(banks[5], 7 ^ (4 * chrConfig));

        }
        public override void TickTimer()
        {

            //timer clock
            if (timer_counter == 0 || reload_flag)
            {
                // A zero counter, or a pending reload from 0xC001, loads the reload value instead
                // of decrementing. So with a reload of 0, the IRQ fires on every tick while
                // enabled. Example: after a 0xC001 write, a reload of 3 gives 3, 2, 1, 0, so the
                // IRQ comes on the fourth tick.
                timer_counter = timer_reload;
                reload_flag = false;
            }
            else
            {
                timer_counter--;
            }
            if (timer_counter == 0 && timer_irq_enabled)
            {
                irq_pending = true;
                bus.cpu.IrqSync();
            }
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address < 0x8000) return;
            // Keeping bits 13 to 15 and bit 0 repeats each register across its 8 KB range; for
            // example, 0x9FFE acts as 0x8000 and 0xBFFF as 0xA001.
            int maskedAddr = address & 0xE001;
            switch (maskedAddr)
            {
                case 0x8000:
                    // Banks are remapped only when a layout flag changes; changing bankSelect
                    // alone remaps nothing.
                    int oldChrConfig = chrConfig, oldPrgConfig = prgConfig;
                    bankSelect = (data & 0x7);
                    prgConfig = (data & 0x40) >> 6;
                    chrConfig = (data & 0x80) >> 7;

                    //changing chr_config?
                    if (oldChrConfig != chrConfig)
                        UpdateChr();
                    //changing prg_config?
                    if (oldPrgConfig != prgConfig)
                        UpdatePrg();
                    break;
                case 0x8001:
                    DoCommand(data);
                    break;
                case 0xA000:
                    if ((data & 0x1) == 0x0) cartrige.mirroring = MIRRORING.VERTICAL;
                    else cartrige.mirroring = MIRRORING.HORIZONTAL;
                    break;
                case 0xA001:
                    // Bit 7 clear disables the work RAM window, and bit 7 set enables it.
                    if ((data & 0x80) == 0) bus.mem.isWRamDisable = true;
                    else bus.mem.isWRamDisable = false;
                    break;

                case 0xC000:
                    timer_reload = data;
                    break;
                case 0xC001:
                    // Zeroing the counter and setting the flag makes the next TickTimer load the
                    // reload value instead of decrementing.
                    timer_counter = 0;
                    reload_flag = true;
                    break;
                case 0xE000:
                    // Disabling also acknowledges a pending IRQ. 0xE001 enables without clearing
                    // one.
                    timer_irq_enabled = false;
                    irq_pending = false;
                    bus.cpu.IrqSync();
                    break;
                case 0xE001:
                    timer_irq_enabled = true;
                    break;
            }


        }
        void DoCommand(byte data)
        {
            // The value is stored first so that UpdateChr and UpdatePrg can rebuild the layout
            // later.
            banks[bankSelect] = data;
            switch (bankSelect)
            {
                case 0:
                    if (chrConfig == 0)
                        Switch2kChr(data >> 1, 0);
                    else Switch2kChr(data >> 1, 2);
                    break;
                case 1:
                    if (chrConfig == 0)
                        Switch2kChr(data >> 1, 1);
                    else Switch2kChr(data >> 1, 3);
                    break;
                case 2:
                    // Wraps the bank number to the count of 1 KB CHR banks. Example: 16 pages give
                    // 128 banks, so data 0x85 becomes 5.
                    data = (byte)(data & ((cartrige.chr_pages * 8) - 1));
                    if (chrConfig == 0)
                    {
                        Switch1kChr(data, 4);
                    }
                    else Switch1kChr(data, 0);
                    break;
                case 3:
                    if (chrConfig == 0)
                        Switch1kChr(data, 5);
                    else Switch1kChr(data, 1);
                    break;
                case 4:
                    if (chrConfig == 0)
                        Switch1kChr(data, 6);
                    else Switch1kChr(data, 2);
                    break;
                case 5:
                    if (chrConfig == 0)
                        Switch1kChr(data, 7);
                    else Switch1kChr(data, 3);
                    break;
                case 6:
                    // Entries 6 and 7 are limited to 64 8 KB banks.
                    data &= 0x3f;
                    if (prgConfig == 0)
                        Switch8kPrg(data, 0);
                    else Switch8kPrg(data, 2);
                    break;
                case 7:
                    data &= 0x3F;
                    Switch8kPrg(data, 1);
                    break;
            }

            // After every command, the second-last bank is mapped again into the slot that entry 6
            // does not use, and the last bank into slot 3.
            if (prgConfig == 0)
            {
                Switch8kPrg((cartrige.prg_rom_pages * 2) - 2, 2);
            }
            else
            {
                Switch8kPrg((cartrige.prg_rom_pages * 2) - 2, 0);
            }
            Switch8kPrg((cartrige.prg_rom_pages * 2) - 1, 3);

        }
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(bankSelect);
            writer.Write(prgConfig);
            writer.Write(chrConfig);
            writer.Write(timer_irq_enabled);
            writer.Write(timer_reload);
            writer.Write(timer_counter);
            writer.Write(banks);
        }

        public override void LoadState(BinaryReader reader)
        {
            // Reset runs first so that banks exists and has its length before
            // ReadBytes(banks.Length). The loaded values then replace the reset defaults.
            Reset();
            base.LoadState(reader);
            bankSelect = reader.ReadInt32();
            prgConfig = reader.ReadInt32();
            chrConfig = reader.ReadInt32();
            timer_irq_enabled = reader.ReadBoolean();
            timer_reload = reader.ReadInt32();
            timer_counter = reader.ReadInt32();
            banks = reader.ReadBytes(banks.Length);
            UpdateChr();
            UpdatePrg();
        }
    }
}
