/*
 * Base for cartridge mappers. The 32 KB program window is mapped through eight 4 KB page pointers
 * and the 8 KB character window through eight 1 KB pointers into the cartridge's unmanaged ROM,
 * which Marshal reads and writes. Create picks a subclass by mapper number, and subclasses rebank
 * by calling the Switch helpers from their hooks. SaveState stores each pointer as an offset from
 * its ROM base, and LoadState checks and rebuilds it, so subclasses must write their own fields
 * after the base and read them back in the same order.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using DalvaRen.Utils;
#nullable enable
namespace DalvaRen.DefaultCore
{
    
    public abstract class Mapper
    {
        /// <summary>
        /// Slot n serves addresses whose bits 12–14 equal n, so CPU $8000 reads slot 0 and $F000
        /// reads slot 7.
        /// </summary>
        public IntPtr[] prg_rom_page;
        /// <summary>
        /// Slot n serves PPU addresses n*0x400 through n*0x400+0x3FF.
        /// </summary>
        public IntPtr[] chr_rom_page;
        public Cartridge cartrige;
        protected Bus bus;
        public bool irq_pending = false;

        /// <summary>
        /// Mapper numbers 21, 23, 25, 27 and 116 share one class. Mapper 1 goes through Configure,
        /// and any unlisted number throws.
        /// </summary>
        public static Mapper Create(Core core)
        {
            Misc.RunInMainThread(()=>UnityEngine.Debug.Log("Mapper: " + core.cartrige.mapper));
            switch (core.cartrige.mapper)
            {
                case 0: return new Mapper0(core);
                case 1: return Mapper1.Configure(core);
                case 2: return new Mapper2(core);
                case 3: return new Mapper3(core);
                case 4: return new Mapper4(core);
                case 5: return new Mapper5(core);
                case 7: return new Mapper7(core);
                case 9: return new Mapper9(core);
                case 10: return new Mapper10(core);
                case 11: return new Mapper11(core);
                case 13: return new Mapper13(core);
                case 15: return new Mapper15(core);
                case 16: return new Mapper16(core);
                case 18: return new Mapper18(core);
                case 21:
                case 23:
                case 25:
                case 27:
                case 116:
                    return new Vrc2_4(core);
                case 22: return new Mapper22(core);
                case 28: return new Mapper28(core);
                case 30: return new Mapper30(core);
                case 32: return new Mapper32(core);
                case 34: return new Mapper34(core);
                case 41: return new Mapper41(core);
                case 64: return new Mapper64(core);
                case 66: return new Mapper66(core);
                case 71: return new Mapper71(core);
                case 87: return new Mapper87(core);
                case 101: return new Mapper101(core);
                case 225: return new Mapper225(core);
                case 228: return new Mapper228(core);
                default:
                    throw new Exception($"Mapper {core.cartrige.mapper} has not been supported yet!");
            }
        }
        public Mapper(Core _core)
        {
            cartrige = _core.cartrige;
            bus = _core.bus;
            prg_rom_page = new IntPtr[8];
            chr_rom_page = new IntPtr[8];
        }

        public virtual void ReadChr(ushort address, out long data)
        {
            // Reads eight consecutive bytes starting at the offset within the 1 KB page that holds
            // the address.
            data = Marshal.ReadInt64(chr_rom_page[(address>>10)&7], address&0x3ff);
        }
        
    public virtual byte ReadChr(ushort address)
    {
      return Marshal.ReadByte(chr_rom_page[address >> 10 & 7], address & 1023);
    }

        public virtual void WriteChr(ushort address, byte data)
        {
            // Writes take effect only with CHR RAM; on ROM they are dropped.
            if(cartrige.is_chrRam)
                Marshal.WriteByte(chr_rom_page[(address>>10)&7], address & 0x3ff, data);
        }

        public virtual byte ReadPrg(ushort address)
        {
            return Marshal.ReadByte(prg_rom_page[(address>>12)&7], address & 0xfff);
        }

        public virtual void WritePrg(ushort address, byte data)
        {}


        public virtual void Reset()
        {
            for (uint i = 0; i < 8; i++)
            {
                // Lays out an identity mapping: slot i points at page i of each ROM, so PRG slot 3
                // starts at offset 0x3000.
                chr_rom_page[i] = new IntPtr(cartrige.chr_rom.ToInt64() + (i << 10));
                prg_rom_page[i] = new IntPtr(cartrige.prg_rom.ToInt64() + (i << 12));
            }
            // With a single program page, slots 4–7 also get the first 16 KB, so both halves show
            // the same code.
            if (cartrige.prg_rom_pages == 1)
            {
                Switch16kPrg(0, 1);
                Switch8kChr(0);
            }
        }

        public virtual void TickTimer()
        {}
    
    public virtual void ClockCPU(int clock)
    {
      
    }

        public virtual void SaveState(BinaryWriter writer)
        {
            // Layout: the IRQ flag, then eight PRG and eight CHR offsets as 64-bit values.
            writer.Write(irq_pending);
            for(int i=0; i<prg_rom_page.Length; i++)
                writer.Write(prg_rom_page[i].ToInt64() - cartrige.prg_rom.ToInt64());
            for(int i=0; i<chr_rom_page.Length; i++)
                writer.Write(chr_rom_page[i].ToInt64() - cartrige.chr_rom.ToInt64());
        }

        public virtual void LoadState(BinaryReader reader)
        {
            irq_pending = reader.ReadBoolean();
            for(int i=0; i<prg_rom_page.Length; i++)
                prg_rom_page[i]= PageAt(cartrige.prg_rom, reader.ReadInt64(), cartrige.prg_roms_4Kpages, 12);
            for(int i=0; i<chr_rom_page.Length; i++)
                chr_rom_page[i]= PageAt(cartrige.chr_rom, reader.ReadInt64(), cartrige.chr_1Kpages, 10);
        }

        private static IntPtr PageAt(IntPtr basePtr, long offset, int pageCount, int pageShift)
        {
            long pageSize = 1L << pageShift;
            // Each offset must leave room for a full page: 8 pages of 4 KB allow offsets from 0 to
            // 28672. Alignment is not checked.
            if (offset < 0 || offset > ((long)pageCount << pageShift) - pageSize)
                throw new InvalidDataException("Page offset in state is out of range.");
            return new IntPtr(basePtr.ToInt64() + offset);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch32kPrg(int start)
        {
            // Converts the 32 KB bank number to a 4 KB page index and wraps it with the page-count
            // mask, which wraps cleanly for power-of-two counts. The loop stops early if fewer
            // than eight pages remain.
            start <<= 3;
            start &= cartrige.prg_roms_4Kpages - 1;
            for (int i = 0; i < 8 && i < (cartrige.prg_roms_4Kpages - start); i++)
            {
                prg_rom_page[i] = new IntPtr(cartrige.prg_rom.ToInt64() + ((start + i) << 12));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch16kPrg(int start, int area)
        {
            // Start 3, area 1 with 16 pages gives index 12, so slots 4–7 get pages 12–15.
            start <<= 2;
            start &= cartrige.prg_roms_4Kpages - 1;
            for (int i = 0; i < 4 && i < (cartrige.prg_roms_4Kpages - start); i++)
            {
                prg_rom_page[(area << 2) | i] = new IntPtr(cartrige.prg_rom.ToInt64() + ((start + i) << 12));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch8kPrg(int start, int area)
        {
            // Area picks an 8 KB quarter. With 8 pages, start 5, area 2 gives 10 & 7 = 2, so slots
            // 4 and 5 get pages 2 and 3.
            start <<=1;
            start &= cartrige.prg_roms_4Kpages - 1;
            for (int i = 0; i < 2 && i < (cartrige.prg_roms_4Kpages - start); i++)
            {
                prg_rom_page[(area << 1) | i] = new IntPtr(cartrige.prg_rom.ToInt64() + ((start + i) << 12));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch8kChr(int start)
        {
            // Same scheme in 1 KB units: an 8 KB bank is eight pages starting at start*8.
            start <<= 3;
            start &= cartrige.chr_1Kpages - 1;
            for (int i = 0; i < 8 && i < (cartrige.chr_1Kpages - start); i++)
            {
                chr_rom_page[i] = new IntPtr(cartrige.chr_rom.ToInt64() + ((start + i) << 10));
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch4kChr(int start, int area)
        {
            // Area 0 is PPU $0000–$0FFF and area 1 is $1000–$1FFF; start 5 becomes page 20 before
            // masking.
            start <<= 2;
            start &= cartrige.chr_1Kpages - 1;

            for (int i = 0; i < 4 && i < (cartrige.chr_1Kpages - start); i++)
            {
                chr_rom_page[(area << 2) | i] = new IntPtr(cartrige.chr_rom.ToInt64() + ((start + i) << 10));
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch2kChr(int start, int area)
        {
            start <<= 1;
            start &= cartrige.chr_1Kpages - 1;
            for (int i = 0; i < 2 && i < (cartrige.chr_1Kpages - start); i++)
            {
                chr_rom_page[(area << 1) | i] = new IntPtr(cartrige.chr_rom.ToInt64() + ((start + i) << 10));
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void Switch1kChr(int start, int area)
        {
            start &= cartrige.chr_1Kpages - 1;
            // A single 1 KB page, where area is the slot index 0–7.
            chr_rom_page[area] = new IntPtr(cartrige.chr_rom.ToInt64() + (start << 10));
        }
    }
}
