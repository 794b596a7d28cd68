/*
 * Emulates a bank-switching cartridge whose registers take 4-bit values, so each bank number or
 * counter value is built from two or four writes to neighbouring addresses. WritePrg decodes
 * writes at 0x8000 and up into three switchable 8 KB PRG slots, eight 1 KB CHR slots, a work RAM
 * switch, mirroring and a down-counting IRQ timer. After every write it trims the timer to the
 * selected width. TickTimer counts the timer down while it is enabled and raises the CPU IRQ at
 * zero, and writes to 0xF000 and 0xF001 clear that IRQ again. SaveState and LoadState store the
 * counter and register state in one fixed order.
 */
using System.IO;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper18 : Mapper
    {
        //Jaleco SS88006
        //pinball quest
        private ushort timer;
        /// <summary>
        /// Reload value built a nibble at a time from writes to 0xE000 (lowest nibble) through
        /// 0xE003 (highest nibble). It reaches the timer only on a write to 0xF000. Example:
        /// nibbles 1, 2, 3 and 4 give 0x4321.
        /// </summary>
        private ushort latch;

        private byte control;
        /// <summary>
        /// Value 0 to 7 taken from bits 1 to 3 of a 0xF001 write. At the end of each WritePrg it
        /// masks the timer to 16, 12, 8 or 4 bits.
        /// </summary>
        private int irq_width;
        private bool timer_irq_enabled;


        private Cpu cpu;


        /// <summary>
        /// Entries 0 to 5 hold the PRG nibble pairs: each even entry holds a low nibble and the
        /// next odd entry the full bank. Entries 11, 12, 13, 6, 7, 8, 9 and 10, in that order, hold
        /// the banks for 1 KB CHR slots 0 to 7.
        /// </summary>
        private byte[] regs = new byte[22];


        public Mapper18(Core core) : base(core) { cpu = core.cpu; }
        public override void WritePrg(ushort address, byte data)
        {
            // Writes below 0x8000 change no register, but they still reach the width mask after
            // this block.
            if (address >= 0x8000)
            {
                switch (address)
                {
                    // The even address only stores the low nibble. The odd address adds its nibble
                    // as the high half and then switches the slot, so the low half must be written
                    // first. Example: 0x8000 ← 0x05, then 0x8001 ← 0x02, maps bank 0x25 into slot
                    // 0.
                    case 0x8000:
                        regs[0] = 0;
                        regs[0] = (byte)(data & 0x0F);
                        break;
                    case 0x8001:
                        regs[1] = 0;
                        regs[1] = (byte)((data & 0x0F) << 4 | regs[0]);
                        Switch8kPrg(regs[1], 0);
                        break;
                    case 0x8002:
                        regs[2] = 0;
                        regs[2] = (byte)(data & 0x0F);
                        break;
                    case 0x8003:
                        regs[3] = 0;
                        regs[3] = (byte)((data & 0x0F) << 4 | regs[2]);
                        Switch8kPrg(regs[3], 1);
                        break;
                    case 0x9000:
                        regs[4] = 0;
                        regs[4] = (byte)(data & 0x0F);
                        break;
                    case 0x9001:
                        regs[5] = 0;
                        regs[5] = (byte)((data & 0x0F) << 4 | regs[4]);
                        Switch8kPrg(regs[5], 2);
                        break;
                    case 0x9002:
                        // Bit 0 both marks save RAM as present and opens the work RAM window; when
                        // the bit is clear, the window is disabled.
                        cartrige.save_ram_present = (data & 0x01) != 0;
                        bus.mem.isWRamDisable = !cartrige.save_ram_present;
                        break;
                    // Each CHR write replaces one nibble and keeps the other. Only the odd (high)
                    // write remaps the slot, so a low nibble written alone takes effect at the
                    // next high write. Example: with regs[11] at 0x37, A000 ← 0x05 stores 0x35,
                    // and that bank is mapped only when A001 is written.
                    case 0xA000:
                        regs[11] &= (0xF0);
                        regs[11] |= (byte)((data & 0x0F));
                        break;
                    case 0xA001:
                        regs[11] &= (0x0F);
                        regs[11] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[11], 0);
                        break;
                    case 0xA002:
                        regs[12] &= (0xF0);
                        regs[12] |= (byte)((data & 0x0F));
                        break;
                    case 0xA003:
                        regs[12] &= (0x0F);
                        regs[12] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[12], 1);
                        break;
                    case 0xB000:
                        regs[13] &= (0xF0);
                        regs[13] |= (byte)((data & 0x0F));
                        break;
                    case 0xB001:
                        regs[13] &= (0x0F);
                        regs[13] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[13], 2);
                        break;
                    case 0xB002:
                        regs[6] &= (0xF0);
                        regs[6] |= (byte)((data & 0x0F));
                        break;
                    case 0xB003:
                        regs[6] &= (0x0F);
                        regs[6] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[6], 3);
                        break;
                    case 0xC000:
                        regs[7] &= (0xF0);
                        regs[7] |= (byte)((data & 0x0F));
                        break;
                    case 0xC001:
                        regs[7] &= (0x0F);
                        regs[7] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[7], 4);
                        break;
                    case 0xC002:
                        regs[8] &= (0xF0);
                        regs[8] |= (byte)((data & 0x0F));
                        break;
                    case 0xC003:
                        regs[8] &= (0x0F);
                        regs[8] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[8], 5);
                        break;
                    case 0xD000:
                        regs[9] &= (0xF0);
                        regs[9] |= (byte)((data & 0x0F));
                        break;
                    case 0xD001:
                        regs[9] &= (0x0F);
                        regs[9] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[9], 6);
                        break;
                    case 0xD002:
                        regs[10] &= (0xF0);
                        regs[10] |= (byte)((data & 0x0F));
                        break;
                    case 0xD003:
                        regs[10] &= (0x0F);
                        regs[10] |= (byte)((data & 0x0F) << 4);
                        Switch1kChr(regs[10], 7);
                        break;
                    // Latch writes leave the running timer untouched.
                    case 0xE000:
                        latch &= 0xFFF0;
                        latch |= (byte)(data & 0x0F);
                        break;
                    case 0xE001:
                        latch &= 0xFF0F;
                        latch |= (byte)((data & 0x0F) << 4);
                        break;
                    case 0xE002:
                        latch &= 0xF0FF;
                        latch |= (ushort)((data & 0x0F) << 8);
                        break;
                    case 0xE003:
                        latch &= 0x0FFF;
                        latch |= (ushort)((data & 0x0F) << 12);
                        break;
                    case 0xF000:
                        // All 16 latch bits are copied here, and the width mask after the switch
                        // trims them. Example: latch 0x4321 with width 1 leaves 0x321.
                        timer = latch;
                        // Writes to 0xF000 and 0xF001 acknowledge the IRQ.
                        irq_pending = false;
                        cpu.IrqSync();
                        timer_irq_enabled = (data & 0x01) == 0;
                        break;
                    case 0xF001:
                        timer_irq_enabled = (data & 0x01) != 0;
                        irq_pending = false;
                        cpu.IrqSync();
                        // Bits 1 to 3 pick the width: 1 is 12-bit, 2 or 3 is 8-bit and 4 to 7 is
                        // 4-bit.
                        irq_width = (data >> 1) & 0x07;
                        break;
                    case 0xF002:
                        {
                            // The two low bits of the value pick the mirroring.
                            int mode = data & 3;
                            switch (mode)
                            {
                                case 0:
                                    cartrige.mirroring = MIRRORING.HORIZONTAL;
                                    break;
                                case 1:
                                    cartrige.mirroring = MIRRORING.VERTICAL;
                                    break;
                                case 2:
                                case 3:
                                default:
                                    cartrige.mirroring = MIRRORING.ONE_SCREEN;
                                    // Mode 2 shows the table at 0x2000 and mode 3 the one at
                                    // 0x2400.
                                    cartrige.mirroringBase = mode == 3 ? 0x2400 : 0x2000;
                                    break;
                            }
                        }
                        break;
                }
            }
            // Runs after every write, including writes below 0x8000; 0 leaves all 16 bits.
            switch (irq_width)
            {
                case 0:
                    break;
                case 1:
                    timer &= 0xFFF;
                    break;
                case 2:
                case 3:
                    // Example: width 2 turns a timer of 0x1234 into 0x34.
                    timer &= 0xFF;
                    break;
                case 4:
                case 5:
                case 6:
                case 7:
                    timer &= 0xF;
                    break;
            }
        }
        /// <summary>
        /// Clears latch and timer and stops counting. It maps the first 16 KB at 0x8000, the last
        /// 16 KB at 0xC000 and CHR bank 0. The nibble registers in regs and irq_width keep their
        /// values.
        /// </summary>
        public override void Reset()
        {
            base.Reset();
            latch = 0;
            timer = 0;
            timer_irq_enabled = false;
            timer = 0;
            latch = 0;
            Switch16kPrg(0, 0);
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);

        }
        /// <summary>
        /// Each call is one count step. A timer of N raises the IRQ on the (N+1)th call after it is
        /// enabled; for example, 2 → 1 → 0, then the third call fires.
        /// </summary>
        public override void TickTimer()
        {
            if (timer_irq_enabled)
            {
                // When the count reaches zero, the IRQ line is raised (the CPU takes it unless
                // interrupts are disabled); the timer then stays off until it is enabled again.
                if (timer == 0)
                {
                    irq_pending = true;
                    cpu.IrqSync();
                    timer_irq_enabled = false;
                    
                }
                else timer--;
            }
        }
        /// <summary>
        /// The field order here must match LoadState exactly. irq_width is an int and takes four
        /// bytes, and regs writes all 22 bytes.
        /// </summary>
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(timer);
            writer.Write(latch);
            writer.Write(control);
            writer.Write(irq_width);
            writer.Write(timer_irq_enabled);
            writer.Write(regs);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            timer = reader.ReadUInt16();
            latch = reader.ReadUInt16();
            control = reader.ReadByte();
            irq_width = reader.ReadInt32();
            timer_irq_enabled = reader.ReadBoolean();
            reader.Read(regs, 0, regs.Length);
        }


    }
}
