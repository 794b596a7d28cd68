/*
 * Extends Mapper1 with a fifth PRG bank bit taken from the CHR registers, which lets 16 KB and 32
 * KB switching reach a second 256 KB half. WriteReg decodes the four registers into mirroring,
 * mode and bank fields, and SwitchPrg turns prgBank and the mode bits into slot mappings.
 */
using DalvaRen.Utils;

namespace DalvaRen.DefaultCore
{
    internal class SUROM : Mapper1
    {
        public SUROM(Core core) : base(core)
        {
        }

        public override void SwitchPrg()
        {
            if (prgSwitchingSize == 1)
            {
                if (prgSwitchingArea == 1)
                {
                    Switch16kPrg(prgBank, 0);
                    // Bit 4 of prgBank picks the 256 KB half, and slot 1 is fixed to that half's
                    // last bank, so prgBank 0x13 maps 0x13 and 0x1F.
                    Switch16kPrg((15 | (prgBank & 0x10)), 1);
                }
                else
                {
                    Switch16kPrg(prgBank, 1);
                    // In the other area setting, slot 0 is fixed to the half's first bank; prgBank
                    // 0x13 puts 0x10 in slot 0.
                    Switch16kPrg((0 | (prgBank & 0x10)), 0);
                }
            }
            else
            {
                // 32 KB mode drops bit 0, so prgBank 0x13 selects 32 KB bank 9.
                Switch32kPrg(prgBank >> 1);
            }
        }

        public override void WriteReg(int regType, int data)
        {
            switch (regType)
            {
                case 0: // Control(int $8000 - $9FFF)

                    mirroringFlag = (byte)(data & 1);
                    onePageMirroring = (byte)((data >> 1) & 1);
                    // Bit 1 clear means one-screen with the base taken from bit 0; bit 1 set means
                    // bit 0 chooses vertical (0) or horizontal (1).
                    if (onePageMirroring == 0)
                    {
                        cartrige.mirroring = MIRRORING.ONE_SCREEN;
                        cartrige.mirroringBase = mirroringFlag == 0 ? 0x2000 : 0x2400;
                    }
                    else
                    {
                        cartrige.mirroring = mirroringFlag == 0 ? MIRRORING.VERTICAL : MIRRORING.HORIZONTAL;
                    }
                    prgSwitchingArea = (byte)((data >> 2) & 1);
                    prgSwitchingSize = (byte)((data >> 3) & 1);
                    chrBankMode = (byte)((data >> 4) & 1);

                    break;

                case 1: // CHR Bank 0(int $A000 - $BFFF)

                    if (chrBankMode == 1)
                    {
                        chrBank0 = (data & 1);
                    }
                    // Bit 4 of this register always becomes prgBank bit 4, and the low four bits
                    // from register 3 are kept; register 2 changes that bit only in CHR mode 1.
                    prgBank = (data & 0x10) | (prgBank & 0x0F);
                    break;

                case 2:
                    if (chrBankMode == 1)
                    {
                        prgBank = (data & 0x10) | (prgBank & 0x0F);
                        chrBank1 = (data & 1);
                    }

                    break;
                case 3:
                    prgBank = (data & 0x0F) | (prgBank & 0x10);
                    break;
            }
        }
    }
}
