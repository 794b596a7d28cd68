/*
 * Writes to addresses with bits 13 and 14 set, such as $6000–$7FFF, select an 8 KB CHR bank from
 * the low two bits.
 */
namespace DalvaRen.DefaultCore
{
    internal sealed class Mapper101 : Mapper
    {
        public Mapper101(Core core) : base(core) {}

        public override void WritePrg(ushort address, byte data)
        {
            if ((address & 0x6000) == 0x6000)
            {
                Switch8kChr(data&0x03);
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
