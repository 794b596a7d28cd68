/*
 * Switches a 32 KB PRG bank and the one-screen mirroring base with one write at 0x8000 or above,
 * while CHR stays on bank 0 from Reset.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper7 : Mapper
    {
        public Mapper7(Core core) : base(core)
        {
        }

        public override void WritePrg(ushort address, byte data)
        {
            if (address >= 0x8000 && address <= 0xffff)
            {
                // The low four bits choose the bank; bit 4 then picks base 0x2400 when set or
                // 0x2000 when clear, and mirroring is one-screen either way.
                Switch32kPrg(data & 0x0F);

                if ((data & 0x10) == 0x10)
                {
                    cartrige.mirroring = MIRRORING.ONE_SCREEN;
                    cartrige.mirroringBase = 0x2400;
                }
                else
                {
                    cartrige.mirroring = MIRRORING.ONE_SCREEN;
                    cartrige.mirroringBase = 0x2000;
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
