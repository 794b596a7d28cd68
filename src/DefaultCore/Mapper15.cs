/*
 * Maps CPU writes anywhere in $8000-$FFFF to a PRG layout chosen by the low two address bits, with
 * data bits 0-5 giving a 16K bank number; CHR stays at the first 8K bank that Reset sets.
 */
using System.Runtime.CompilerServices;

namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper15 : Mapper
    {
        public Mapper15(Core core) : base(core) {}

        public override void WritePrg(ushort address,byte data)
        {
            if (address >= 0x8000 && address <= 0xFFFF)
            {
                byte start = (byte)(data & 0x3F); //low 6 bits
                cartrige.mirroring = ((data & 0x40) != 0 ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL);
                // Bit 7 is shifted down to 0 or 1 so it can be added as the 8K half of the bank.
                byte highBit = (byte)(data & 0x80); //high bit
                highBit >>= 7;
                // Address bits 0-1 select the banking mode; data bit 6 sets mirroring in every
                // mode.
                switch (address & 0x03)
                {
                    // Mode 0 maps a 32K pair: data 0x05 gives start 5, so $8000 gets bank 4
                    // (5&0x3E) and $C000 gets bank 5.
                    case 0:
                        Switch16kPrg(start & 0x3E,0);
                        Switch16kPrg(start | 1,1);
                        break;
                    // Mode 1 puts start|7 at $C000, so start 2 maps bank 7 there.
                    case 1:
                        Switch16kPrg(start,0);
                        Switch16kPrg(start | 7,1);
                        break;
                    // Data 0x83 gives start 3 and high bit 1, so 8K bank 7 fills $8000-$FFFF.
                    case 2:
                        // Bit 7 selects the 8K half of the 16K bank, mirrored into all four slots.
                        Switch8kPrg(start*2+highBit, 0);
                        Switch8kPrg(start*2+highBit, 1);
                        Switch8kPrg(start*2+highBit, 2);
                        Switch8kPrg(start*2+highBit, 3);
                        break;
                    case 3:
                        Switch16kPrg(start, 0);
                        Switch16kPrg(start, 1);
                        break;
                }
            }
        }

        public override void Reset()
        {
            base.Reset();
            Switch32kPrg(0);
            Switch8kChr(0);
        }
  }
}
