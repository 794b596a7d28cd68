/*
 * Emulates a board whose registers sit at $6000-$600F, $7FF0-$7FFF and $8000-$800F, where the low
 * address nibble selects eight 1K CHR banks, a 16K PRG bank at $8000, mirroring, and a 16-bit
 * down-counting IRQ timer with a separately written reload latch. $C000 keeps the last 16K bank
 * set by Reset. TickTimer raises irq_pending when the count reaches zero, and a write to register
 * A clears it. SaveState and LoadState append the three timer fields after the base page offsets
 * and must keep the same order.
 */
using System.IO;


namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// Bank and IRQ registers at $6000-$600F and $7FF0-$800F, matched through address&gt;&gt;4.
    /// </summary>
    internal sealed class Mapper16 : Mapper
    {
        /// <summary>
        /// Counts down once per TickTimer call while enabled, and is reloaded from the latch on
        /// enable and after firing.
        /// </summary>
        private ushort timer_irq_counter_16;
        private ushort timer_irq_Latch_16;
        private bool timer_irq_enabled;
        private Cpu cpu;
        public Mapper16(Core core):base(core)
        {
            cpu = core.cpu;
        }

        public override void WritePrg(ushort address, byte data)
    {
      // Dropping the low nibble leaves one case per 16-byte register window; writes to any other
      // address are ignored.
      switch (address >> 4)
      {
        case 0x600: 
        case 0x7FF: 
        case 0x800:
          // Registers 0-7 pick the 1K CHR bank for the slot of the same number, e.g. writing 5 to
          // $6003 maps 1K page 5 at PPU $0C00.
          switch (address & 0xF)
          {
            case 0x0:
              Switch1kChr(data, 0);
              break;
            case 0x1:
              Switch1kChr(data, 1);
              break;
            case 0x2:
              Switch1kChr(data, 2);
              break;
            case 0x3:
              Switch1kChr(data, 3);
              break;
            case 0x4:
              Switch1kChr(data, 4);
              break;
            case 0x5:
              Switch1kChr(data, 5);
              break;
            case 0x6:
              Switch1kChr(data, 6);
              break;
            case 0x7:
              Switch1kChr(data, 7);
              break;
            case 0x8:
              Switch16kPrg(data, 0);
              break;
            case 0x9:
              // Only the two low data bits count; values 2 and 3 choose one-screen mirroring from
              // the $2000 or $2400 nametable.
              switch (data & 3)
              {
                case 0:
                  cartrige.mirroring = MIRRORING.VERTICAL;
                  break;
                case 1:
                  cartrige.mirroring = MIRRORING.HORIZONTAL;
                  break;
                case 2:
                  cartrige.mirroring = MIRRORING.ONE_SCREEN;
                  cartrige.mirroringBase = 0x2000;
                  break;
                case 3:
                  cartrige.mirroring = MIRRORING.ONE_SCREEN;
                  cartrige.mirroringBase = 0x2400;
                  break;
              }

              break;
            case 0xA:
              // Enabling loads the counter from the latch; any write acknowledges the IRQ.
              timer_irq_enabled = ((data & 1) != 0);
              timer_irq_counter_16 = timer_irq_Latch_16;
              irq_pending = false;
              cpu.IrqSync();
              break;
            case 0xB: //Low Byte
              // The 16-bit reload value is written one byte at a time; each write keeps the other
              // byte.
              timer_irq_Latch_16 &= 0xFF00;
              timer_irq_Latch_16 |= data;
              break;
            case 0xC: //High Byte
              timer_irq_Latch_16 &= 0x00ff;
              timer_irq_Latch_16 |= (ushort)(data << 8);
              break;
            // Register D, like E and F, is accepted and has no effect.
            case 0xd:
              break;
          }

          break;
      }
    }

        public override void Reset()
        {
            base.Reset();
            timer_irq_counter_16 = 0;
            timer_irq_Latch_16 = 0;
            timer_irq_enabled = false;
            Switch16kPrg(0, 0);
            // The last 16K bank is fixed at $C000, since later writes only switch the $8000 half.
            Switch16kPrg(cartrige.prg_rom_pages - 1, 1);
            Switch8kChr(0);
        }
        /// <summary>
        /// Called per timer tick; when the count reaches zero the IRQ is raised and the timer
        /// disables itself until re-enabled.
        /// </summary>
        public override void TickTimer()
        {
            if (timer_irq_enabled)
            {
                // With a latch of 3, the ticks after enabling see 3, 2, 1 and 0, so the IRQ fires
                // on the fourth tick.
                if (timer_irq_counter_16 == 0)
                {
                    irq_pending = true;
                    cpu.IrqSync();
                    timer_irq_enabled = false;
                    timer_irq_counter_16 = timer_irq_Latch_16;
                }
                else
                    timer_irq_counter_16--;
            }
        }
        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(timer_irq_counter_16);
            writer.Write(timer_irq_Latch_16);
            writer.Write(timer_irq_enabled);
        }

        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            timer_irq_counter_16 = reader.ReadUInt16();
            timer_irq_Latch_16 = reader.ReadUInt16();
            timer_irq_enabled = reader.ReadBoolean();
        }
  }
}
