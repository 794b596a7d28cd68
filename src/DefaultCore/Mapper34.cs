/*
 * Writes to 0x7FFD or to any address at 0x8000 or above select the 32 KB PRG bank from the whole
 * data byte. 0x7FFE and 0x7FFF select the 4 KB CHR banks at 0x0000 and 0x1000.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper34 : Mapper
    {
        //Mapper BNROM
        //Deadly Towers
        //Nights of The Round Table
        //Impossible Mission 2 -(U) [o1]
        //pesadelo_on_elm_street

        public Mapper34(Core core) : base(core) { }
        public override void WritePrg(ushort address, byte data)
        {
            if (address == 0x7FFD)
            {
                Switch32kPrg(data);
            }
            else if (address == 0x7FFE)
            {
                Switch4kChr(data, 0);
            }
            else if (address == 0x7FFF)
            {
                Switch4kChr(data, 1);
            }
            else if (address >= 0x8000) Switch32kPrg(data);

        }
        public override void Reset()
        {
            base.Reset();
            Switch32kPrg(0);
            Switch8kChr(0);

        }
    }
}
