/*
 * Maps each CPU address to the component behind it: mirrored scratch RAM, the eight PPU registers
 * repeated through 0x2000-0x3FFF, APU and pad ports, save RAM at 0x6000-0x7FFF, and the mapper for
 * the rest. ReadMemory8 and WriteMemory8 have the register side effects. PeekMemory8 skips every
 * register, so debuggers can read without changing state. All component fields must be set before
 * the first access.
 */
namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// The CPU address space: RAM, PPU and APU registers, pads, save RAM and the mapper.
    /// </summary>
    public class Bus
    {
        public Core core;
        public Memory mem;
        public Cpu cpu;
        public PPU ppu;
        public APU apu;
        public Input input;
        public Mapper mapper;
        public Cartridge cartrige;

        public byte ReadMemory8(ushort address)
        {
            if (address < 0x2000)
                return mem.scratchRam[address & 0x7FF];
            if (address < 0x4000)
            {
                // Only the low three bits select a PPU register, so 0x3456 reaches register 6.
                switch (address & 7)
                {
                    case 2: return ppu.Status_Register_Read();
                    case 4: return ppu.SpriteRam_IO_Register_Read();
                    case 7: return ppu.VRAM_IO_Register_Read();
                    // Registers 0, 1, 3, 5 and 6 cannot be read and give 0.
                    default: return 0;
                }
            }
            if (address == 0x4015)
                return apu.ReadStatus();
            if (address == 0x4016 || address == 0x4017)
                return (byte)(input.InputRead(address - 0x4016) | 0x40);
            if (address < 0x6000)
                return (byte)(address >> 8);
            if (address < 0x8000)
                return mem.isWRamDisable ? (byte)(address >> 8) : mem.saveRam[address - 0x6000];
            return mapper.ReadPrg(address);
        }

        public ushort ReadMemory16(ushort address)
        {
            // Little-endian: the low byte comes from address; at 0xFFFF the ushort cast wraps the
            // high byte to 0x0000.
            return (ushort)(ReadMemory8(address) | ReadMemory8((ushort)(address + 1)) << 8);
        }

        public byte WriteMemory8(ushort address, byte data)
        {
            if (address < 0x2000)
            {
                mem.scratchRam[address & 0x7FF] = data;
            }
            else if (address < 0x4000)
            {
                // Register 2 has no case, so writes to it are dropped.
                switch (address & 7)
                {
                    case 0: ppu.Control_Register_1_Write(data); break;
                    case 1: ppu.Control_Register_2_Write(data); break;
                    case 3: ppu.SpriteRam_Address_Register_Write(data); break;
                    case 4: ppu.SpriteRam_IO_Register_Write(data); break;
                    case 5: ppu.VRAM_Address_Register_1_Write(data); break;
                    case 6: ppu.VRAM_Address_Register_2_Write(data); break;
                    case 7: ppu.VRAM_IO_Register_Write(data); break;
                }
            }
            else if (address == 0x4014)
            {
                // OAM DMA copies a whole page and stalls the CPU for 513 cycles.
                for (int i = 0; i < 256; i++)
                    ppu.SpriteRam_IO_Register_Write(ReadMemory8((ushort)(data << 8 | i)));
                // The copy reads page data, so data 0x02 copies 0x0200-0x02FF.
                cpu.cycle += 513 * 3;
            }
            else if (address == 0x4016)
            {
                // 0x4016 goes only to the pads and never to the APU.
                input.InputWrite(data);
            }
            else if (address < 0x4018)
            {
                // The remaining ports from 0x4000 to 0x4017, including 0x4015 and 0x4017, go to
                // the APU; 0x4018-0x401F are ignored.
                apu.Write(address, data);
            }
            else if (address >= 0x4020)
            {
                if (address >= 0x6000 && address < 0x8000 && !mem.isWRamDisable)
                    mem.saveRam[address - 0x6000] = data;
                // Every write from 0x4020 up reaches the mapper, even one already stored in save
                // RAM.
                mapper.WritePrg(address, data);
            }
            return data;
        }

        /// <summary>
        /// Reads without touching PPU, APU or pad registers.
        /// </summary>
        public byte PeekMemory8(ushort address)
        {
            if (address < 0x2000)
                return mem.scratchRam[address & 0x7FF];
            // Unlike ReadMemory8, the isWRamDisable flag is ignored here.
            if (address >= 0x6000 && address < 0x8000)
                return mem.saveRam[address - 0x6000];
            if (address >= 0x8000 && mapper != null)
                return mapper.ReadPrg(address);
            // The 0x2000-0x5FFF range gives 0 here, as does any address with no mapper.
            return 0;
        }
    }
}
