/*
 * Implements a serially loaded register. Each CPU write at $8000 or above shifts data bit 0 into a
 * five-bit shift register. The fifth write commits the value to one of four registers, chosen by
 * address bits 13–14. WriteReg decodes that value into mirroring, PRG and CHR modes and bank
 * numbers, then SwitchChr and SwitchPrg rebuild the page pointers from those fields. Configure
 * returns a SUROM for 32-page cartridges with CHR RAM.
 */
using System.IO;
namespace DalvaRen.DefaultCore
{
    internal class Mapper1 : Mapper
    {
        protected byte mirroringFlag,onePageMirroring;
        protected byte prgSwitchingArea,prgSwitchingSize,chrBankMode;
        protected int prgBank,chrBank0,chrBank1;
        protected int shiftReg, shiftCount;

        public static Mapper1 Configure(Core core)
        {
            if (core.cartrige.prg_rom_pages == 32 && core.cartrige.is_chrRam)
            {
                return new SUROM(core);
            }

            return new Mapper1(core);
        }
        public Mapper1(Core core) : base(core)
        {
            // This calls the virtual Reset, so an override in a subclass runs before that
            // subclass's constructor body.
            Reset();
        }
        public void SwitchChr()
        {
            // Mode 1 uses two independent 4 KB banks. Otherwise one 8 KB bank is used, ignoring
            // bit 0 of chrBank0, so 5 becomes bank 2.
            if (chrBankMode == 1)
            {
                Switch4kChr(chrBank0,0);
                Switch4kChr(chrBank1,1);
            }
            else
            {
                Switch8kChr(chrBank0>>1);
            }
        }

        public virtual void SwitchPrg()
        {
            if (prgSwitchingSize == 1)//16k switching mode
            {
                // Area 1 switches $8000 and fixes the last 16 KB bank at $C000; area 0 fixes bank
                // 0 at $8000 and switches $C000.
                if (prgSwitchingArea == 1)
                {
                    Switch16kPrg(prgBank,0);
                    Switch16kPrg(cartrige.prg_rom_pages - 1,1);
                }
                else
                {
                    Switch16kPrg(prgBank,1);
                    Switch16kPrg(0,0);
                }
            }
            else
            {
                // 32 KB mode drops bit 0 of the bank number, so prgBank 7 becomes 32 KB bank 3.
                Switch32kPrg(prgBank>>1);
            }
        }

        public virtual void WriteReg(int regType,int data)
        {
            switch (regType)
            {
                case 0:
                    mirroringFlag = (byte)(data & 1);
                    onePageMirroring = (byte)((data >> 1) & 1);
                    if (onePageMirroring == 0)//one screen
                    {
                        cartrige.mirroring = MIRRORING.ONE_SCREEN;
                        // Bit 0 picks which nametable the single screen uses.
                        cartrige.mirroringBase = mirroringFlag == 0 ? 0x2000 : 0x2400;
                    }
                    else
                        cartrige.mirroring = mirroringFlag == 0 ? MIRRORING.VERTICAL : MIRRORING.HORIZONTAL;
                    prgSwitchingArea = (byte)((data >> 2) & 1);
                    prgSwitchingSize = (byte)((data >> 3) & 1);
                    chrBankMode = (byte)((data >> 4) & 1);
                    break;
                case 1:
                    // CHR banks keep five bits; the PRG bank below keeps four.
                    chrBank0 = data & 0x1f;
                    break;
                case 2:
                    chrBank1 = data & 0x1f;
                    break;
                case 3:
                    prgBank = data & 0x0f;
                    break;
            }
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address < 0x8000)
                return ;
            // Bit 7 set abandons any partial value and selects 16 KB mode with the last bank at
            // $C000. The page pointers follow at the next SwitchPrg.
            if ((data & 0x80) == 0x80)
            {
                shiftReg = 0;
                shiftCount = 0;
                prgSwitchingArea = 1;
                prgSwitchingSize = 1;
                return;
            }
            
            // The new bit enters at bit 4 and earlier bits move down, so the first write ends in
            // bit 0: writing 1, 0, 1, 1, 0 leaves 0b01101 = 13.
            shiftReg >>= 1;
            shiftReg |= ((data & 1) << 4);
            shiftCount++;
            if (shiftCount == 5)
            {
                // $8000–$9FFF selects control, $A000–$BFFF and $C000–$DFFF the two CHR banks, and
                // $E000–$FFFF the PRG bank.
                WriteReg((address >> 13) & 3,shiftReg);
                SwitchChr();
                SwitchPrg();
                shiftReg = 0;
                shiftCount = 0;
            }
        }

        public override void Reset()
        {
            base.Reset();
            shiftReg = 0;
            shiftCount = 0;
            prgBank = 0;
            chrBank0 = 0;
            chrBank1 = 0;
            
            // These flags match a control value of 0x1F: 16 KB mode with the last bank fixed at
            // $C000, and two 4 KB CHR banks.
            mirroringFlag = 1;
            onePageMirroring = 1;
            prgSwitchingArea = 1;
            prgSwitchingSize = 1;
            chrBankMode = 1;

            SwitchChr();
            SwitchPrg();
        }

        public override void SaveState(BinaryWriter writer)
        {
            base.SaveState(writer);
            writer.Write(mirroringFlag);
            writer.Write(onePageMirroring);
            writer.Write(prgSwitchingArea);
            writer.Write(prgSwitchingSize);
            writer.Write(chrBankMode);
            // Every field fits a byte: banks are at most 0x1F, shiftReg stays below 0x20 and
            // shiftCount below 5.
            writer.Write((byte)prgBank);
            writer.Write((byte)chrBank0);
            writer.Write((byte)chrBank1);
            writer.Write((byte)shiftReg);
            writer.Write((byte)shiftCount);
        }
        public override void LoadState(BinaryReader reader)
        {
            base.LoadState(reader);
            // The page pointers themselves come from the base state, so no rebanking is needed
            // here.
            mirroringFlag = reader.ReadByte();
            onePageMirroring = reader.ReadByte();
            prgSwitchingArea = reader.ReadByte();
            prgSwitchingSize = reader.ReadByte();
            chrBankMode = reader.ReadByte();
            prgBank = reader.ReadByte();
            chrBank0 = reader.ReadByte();
            chrBank1 = reader.ReadByte();
            shiftReg = reader.ReadByte();
            shiftCount = reader.ReadByte();
        }
    }
}
