using System;

namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// The values index PPU.masks, so the order is fixed.
    /// </summary>
    public enum MIRRORING
    {
        HORIZONTAL,
        VERTICAL,
        ONE_SCREEN,
        FOUR_SCREEN
    }

    /// <summary>
    /// The iNES image: PRG and CHR live in unmanaged memory that the mappers read through IntPtr.
    /// </summary>
    public class Cartridge
    {
        public int mapper;
        public MIRRORING mirroring;
        public int mirroringBase = 0x2000;
        public int prg_rom_pages, prg_roms_4Kpages;
        public int chr_pages, chr_1Kpages;
        public IntPtr prg_rom, chr_rom;
        public bool is_chrRam;
        public bool save_ram_present;
    }
}
