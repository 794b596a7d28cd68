/*
 * Multicart banking taken from the written address. Bits 11 and 12 pick a chip, bits 6 to 10 a 16
 * KB page, bit 5 a single mirrored 16 KB page or an aligned pair, and bit 13 the mirroring. Reset
 * performs one write to 0x8000 with value 0.
 */
namespace DalvaRen.DefaultCore
{
    // ActionIndustries
    // Cheetahmen II
    // Action 52
    internal sealed class Mapper228 : Mapper
    {
        public Mapper228(Core core) : base(core)	{ }

        public override void Reset()
        {
            WritePrg(0x8000,0);
        }

        public override void WritePrg(ushort addr, byte value)
        {
        	
			if (addr >= 0x8000) 
			{
				cartrige.mirroring = ((addr & 0x2000) == 0x2000) ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;

				int chip = (addr >> 11) & 0x3;
				// Chip 3 is treated as chip 2.
				if (chip == 0x3) chip = 0x2;
				
				uint page = ((uint)(addr >> 6) & 0x1f) | ((uint)chip << 5);
				
				if ((addr & 0x20) == 0x20) 
				{
					Switch16kPrg((int)page,0);
					Switch16kPrg((int)page,1);
				} 
				else 
				{
					Switch16kPrg((int)page & 0xFE, 0);
    				Switch16kPrg(((int)page & 0xFE) + 1, 1);
				}

				// Example: address 0x8005 with value 2 selects CHR bank (5 << 2) | 2 = 22.
				Switch8kChr((int)(((uint)addr & 0xF) << 2 | (uint)value & 3));
			}
        }
    }
}
