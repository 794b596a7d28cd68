/*
 * Runs a family of boards told apart by cartrige.mapper in Reset, which picks an address remap, a
 * CHR bank fixup and the board type, 2 or 4. Each write at 0x8000 or above is remapped onto
 * canonical register addresses 0xN000-0xN003. It then updates PRG, CHR, mirroring or IRQ state,
 * and SyncPRG and SyncCHR apply the banks. Type 4 boards also run an 8-bit up-counting IRQ timer
 * clocked from ClockCPU, either through a 341-unit prescaler or in cycle mode. LoadState calls
 * Reset first so the delegates and type exist before the saved registers are applied.
 */
using System.IO;
using DalvaRen.Utils;

namespace DalvaRen.DefaultCore
{
    internal sealed class Vrc2_4 : Mapper
    {
        private delegate int Func(int addr);

        /// <summary>
        /// Moves the board's register-select address lines into bits 0-1 and keeps bits 12-14 as
        /// the register group; it is assigned only in Reset.
        /// </summary>
        private Func remap;
        /// <summary>
        /// Identity, except for mapper 22, where the combined bank number is halved.
        /// </summary>
        private Func fix_chr;
        private int type;
        private int prg_reg_mask_8k;
        /// <summary>
        /// Set for mapper 27 only: writes to odd CHR registers keep five bits instead of four.
        /// </summary>
        private bool extrabig_chr;
        private bool prg_mode, irq_mode, irq_enabled, irq_autoen;
        private byte irq_reload, irq_counter;
        private int irq_prescaler;
        public int[] prg_bank_reg_8k = new int[2];
        /// <summary>
        /// Sixteen halves, two per 1 KB CHR slot: an even index holds the low part and an odd index
        /// the high part.
        /// </summary>
        public int[] chr_bank_reg_1k = new int[16];

        public Vrc2_4(Core core) : base(core)
        {
        }

        private int AddrA1A0(int addr)
        {
            // Swaps A0 and A1, so 0xB001 becomes 0x3002.
            return (addr & 0x7000) | (addr >> 1 & 0x1) | (addr << 1 & 0x2);
        }

        private int AddrA0A1(int addr)
        {
            return (addr & 0x7003);
        }

        private int AddrA1A2(int addr)
        {
            return (addr & 0x7000) | (addr >> 1 & 0x3);
        }

        private int AddrA6A7(int addr)
        {
            return (addr & 0x7000) | (addr >> 6 & 0x3);
        }

        private int AddrA2A3(int addr)
        {
            return (addr & 0x7000) | (addr >> 2 & 0x3);
        }

        private int AddrA3A2(int addr)
        {
            return (addr & 0x7000) | (addr >> 3 & 0x1) | (addr >> 1 & 0x2);
        }

        private int AddrA1A2_A6A7(int addr)
        {
            // ORs both line pairs so either wiring reaches the same register; 0x9080 becomes
            // 0x1002 through A6 and A7.
            return (addr & 0x7000) | (addr >> 1 & 0x3) | (addr >> 6 & 0x3);
        }

        private int AddrA0A1_A2A3(int addr)
        {
            // Keeps A0 and A1 in place and also ORs in A2 and A3.
            return (addr & 0x7003) | (addr >> 2 & 0x3);
        }

        private int AddrA3A2_A1A0(int addr)
        {
            // A3 and A1 feed bit 0, and A2 and A0 feed bit 1; 0xB008 becomes 0x3001.
            return (addr & 0x7000) | (addr >> 3 & 0x1) | (addr >> 1 & 0x3) | (addr << 1 & 0x2);
        }

        public override void Reset()
        {
            // Set before the switch so every board except mapper 22 gets the identity.
            fix_chr = (int b) => b;

            switch (cartrige.mapper)
            {
                case 21:
                    type = 4;
                    remap = AddrA1A2_A6A7;
                    break;
                case 22:
                    type = 2;
                    remap = AddrA1A0;
                    fix_chr = (int b) => b >> 1;
                    break;
                case 23:
                    type = 4;
                    remap = AddrA0A1_A2A3;
                    break;
                case 25:
                    type = 4;
                    remap = AddrA3A2_A1A0;
                    break;
                case 27:
                    extrabig_chr = true;
                    remap = AddrA0A1;
                    type = 4;
                    break;
                case 116:
                    remap = AddrA0A1;
                    type = 2;
                    break;
                // Mappers 24 and 26 set neither type nor remap here.
                case 24: //VRC6A
                    break;
                case 26: //VRC6B
                    break;
            }

            // Five-bit PRG registers cover 32 banks of 8 KB.
            prg_reg_mask_8k = 0x1F;  //5-bit
            prg_bank_reg_8k[0] = 0;
            prg_bank_reg_8k[1] = 1;

            SyncPRG();
            SyncCHR();

            cartrige.mirroring = MIRRORING.VERTICAL;
        }

        private void SyncPRG()
        {
            // prg_mode moves register 0 from slot 0 to slot 2 and fixes slot 0 at 0xFE; slot 3
            // stays at 0xFF in both modes.
            if (prg_mode)
            {
                Switch8kPrg(0xFE, 0);
                Switch8kPrg((byte)prg_bank_reg_8k[1], 1);
                Switch8kPrg((byte)prg_bank_reg_8k[0], 2);
                Switch8kPrg(0xFF, 3);
            }
            else
            {
                Switch8kPrg((byte)prg_bank_reg_8k[0], 0);
                Switch8kPrg((byte)prg_bank_reg_8k[1], 1);
                Switch8kPrg(0xFE, 2);
                Switch8kPrg(0xFF, 3);
            }
        }

        public void SyncCHR()
        {
            for (int a = 0; a < 8; a++)
            {
                int bank_lo = chr_bank_reg_1k[a * 2];
                int bank_hi = chr_bank_reg_1k[a * 2 + 1];

                // Low part plus high part times 16: halves 5 and 2 give bank 0x25 (37), or 18
                // after mapper 22's halving.
                int bank = bank_lo + bank_hi * 0x10;
                bank = fix_chr(bank);
                Switch1kChr(bank, a);
            }
        }

        public override void WritePrg(ushort addr, byte value)
        {
            if (addr < 0x8000)
                return;
            // After remapping, only the register group and two select bits remain, so the switch
            // below sees values such as 0x3002.
            addr = (ushort)remap(addr);

            //O1  1  1  2
            //O1 A1 A2 Value of bit 0 of CHR register to write to, or mirroring
            //O0 A0 A3 Value of bits 1-4 of CHR register to write to, or language switching	
            int v = value & 0xF;
            // Odd canonical addresses hold the high part of a CHR bank, which is the only place
            // mapper 27 keeps a fifth bit.
            if ((addr & 1) == 1 && extrabig_chr)
            {
                v = value & 0x1F;
            }

            switch (addr)
            {
                case 0:
                case 1:
                case 2:
                case 3:
                    prg_bank_reg_8k[0] = value & prg_reg_mask_8k;
                    SyncPRG();
                    break;

                case 0x1000:
                case 0x1001:
                    switch (value & 3)
                    {
                        case 0: cartrige.mirroring = MIRRORING.VERTICAL; break;
                        case 1: cartrige.mirroring = MIRRORING.HORIZONTAL; break;
                        case 2: cartrige.mirroring = MIRRORING.ONE_SCREEN; cartrige.mirroringBase = 0x2000; break;
                        case 3: cartrige.mirroring = MIRRORING.ONE_SCREEN; cartrige.mirroringBase = 0x2400; break;
                    }
                    break;
                case 0x1002:
                case 0x1003:
                    if (type != 4)
                    {
                        // Type 2 boards treat these addresses as more mirroring registers; type 4
                        // boards use bit 1 as the PRG mode.
                        goto case 0x1000;
                    }
                    prg_mode = value.Bit(1);
                    SyncPRG();
                    break;

                case 0x2000:
                case 0x2001:
                case 0x2002:
                case 0x2003:
                    prg_bank_reg_8k[1] = value & prg_reg_mask_8k;
                    SyncPRG();
                    break;

                case 0x3000:
                case 0x3001:
                case 0x3002:
                // Each group of four fills two slots at index (group - 3) * 4 + select, so 0x4002
                // sets the low part of slot 3.
                case 0x3003: chr_bank_reg_1k[addr - 0x3000] = v; SyncCHR(); break;
                case 0x4000:
                case 0x4001:
                case 0x4002:
                case 0x4003: chr_bank_reg_1k[(addr - 0x4000) + 4] = v; SyncCHR(); break;
                case 0x5000:
                case 0x5001:
                case 0x5002:
                case 0x5003: chr_bank_reg_1k[(addr - 0x5000) + 8] = v; SyncCHR(); break;
                case 0x6000:
                case 0x6001:
                case 0x6002:
                case 0x6003: chr_bank_reg_1k[(addr - 0x6000) + 12] = v; SyncCHR(); break;

                case 0x7000:
                    if (type == 2) return;
                    // The reload value is built from two nibble writes, the low nibble at 0x7000
                    // and the high nibble at 0x7001.
                    irq_reload &= 0xF0;
                    irq_reload |= (byte)(value & 0xF);
                    break;
                case 0x7001:
                    if (type == 2) return;
                    irq_reload &= 0x0F;
                    irq_reload |= (byte)(value << 4);
                    break;
                case 0x7002:
                    if (type == 2) return;
                    irq_mode = value.Bit(2);
                    irq_autoen = value.Bit(0);
                    // Bit 1 enables the timer and restarts it, loading the counter from reload and
                    // the prescaler with 341. Any write here clears a pending IRQ, and IrqSync
                    // lets the CPU see the change.
                    if (value.Bit(1))
                    {
                        irq_enabled = true;
                        irq_counter = irq_reload;
                        irq_prescaler = 341;
                    }
                    else
                    {
                        irq_enabled = false;
                    }

                    irq_pending = false;
                    bus.cpu.IrqSync();
                    break;
                case 0x7003:
                    if (type == 2) return;
                    irq_pending = false;
                    // Acknowledge: clears the pending flag and restores the enable from the
                    // auto-enable bit stored by the last 0x7002 write.
                    irq_enabled = irq_autoen;
                    bus.cpu.IrqSync();
                    break;
            }
        }

        private void ClockIRQ()
        {
            if (type == 2) return;
            // The counter counts up and fires on the tick after 255, then reloads, so reload 0xFD
            // fires every 3 ticks.
            if (irq_counter == 255)
            {
                irq_pending = true;
                irq_counter = irq_reload;
                bus.cpu.IrqSync();
            }
            else
            {
                irq_counter++;
            }
        }

        public override void ClockCPU(int clock)
        {
            if (type == 2) return;
            if (!irq_enabled)
                return;
            //timer
            if (irq_mode)
            {
                // In cycle mode the counter steps once per CPU clock, which is three units.
                for (int i = 0; i < clock / 3; i++)
                    ClockIRQ();
            }
            else
            {
                // One tick per 341 units. Adding 341 rather than assigning it keeps any overshoot,
                // and each call ticks at most once; for example, prescaler 5 and clock 12 give -7,
                // then 334 and one tick.
                irq_prescaler -= clock;
                if (irq_prescaler <= 0)
                {
                    irq_prescaler += 341;
                    ClockIRQ();
                }
            }
        }

        public override void SaveState(BinaryWriter writer)
        {
            for (int i = 0; i < 2; i++)
                writer.Write(prg_bank_reg_8k[i]);
            for (int i = 0; i < 16; i++)
                writer.Write(chr_bank_reg_1k[i]);

            writer.Write(prg_mode);
            writer.Write(irq_mode);
            writer.Write(irq_enabled);
            writer.Write(irq_autoen);
            writer.Write(irq_reload);
            writer.Write(irq_counter);
            writer.Write(irq_prescaler);
        }

        public override void LoadState(BinaryReader reader)
        {
            // Reset rebuilds remap, fix_chr and type from the cartridge's mapper number, since
            // they are not saved; the rest is read back in SaveState's order.
            Reset();
            for (int i = 0; i < 2; i++)
                prg_bank_reg_8k[i] = reader.ReadInt32();
            for (int i = 0; i < 16; i++)
                chr_bank_reg_1k[i] = reader.ReadInt32();

            prg_mode = reader.ReadBoolean();
            irq_mode = reader.ReadBoolean();
            irq_enabled = reader.ReadBoolean();
            irq_autoen = reader.ReadBoolean();
            irq_reload = reader.ReadByte();
            irq_counter = reader.ReadByte();
            irq_prescaler = reader.ReadInt32();

            // Applied only after every field is read, so the mappings match the restored
            // registers.
            SyncCHR();
            SyncPRG();
        }
    }
}
