/*
 * Implements ICore by joining bus, CPU, PPU, APU and pads. Init builds them, LoadRom parses an
 * iNES or NES 2.0 header into a Cartridge with PRG and CHR copied to unmanaged memory, then
 * creates the mapper. RunFrame then advances the machine one scanline at a time, spreading
 * fractional cycles across lines, and hands the finished picture to the video callback. SaveState
 * and LoadState write and read one stream in the same order, and CloseRom frees the unmanaged
 * blocks.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// Runs one frame as whole scanlines: CPU first, then APU, then PPU. Save states carry the ROM,
    /// so they load into a core with no ROM open.
    /// </summary>
    public class Core : ICore
    {
        public delegate int GetColor(int x, int y);

        /// <summary>
        /// RunFrame throws once state is STOP; Reset and LoadRom set it back to RUN.
        /// </summary>
        public enum STATE
        {
            RUN,
            STOP
        }

        /// <summary>
        /// Version of the state layout. PPU.LoadState reads an extra 4K block when it is 0.
        /// </summary>
        public const int Format = 1;

        public STATE state;
        public Bus bus;
        public Cpu cpu;
        public PPU ppu;
        public APU apu;
        public Input input;
        public Cartridge cartrige;

        /// <summary>
        /// SetTiming sets the whole part; RunFrame then changes it each line to spread the
        /// fraction.
        /// </summary>
        public int CyclesPerScanline;
        public int ScanlinesOfVBLANK;
        public int ScanlinesPerFrame;
        /// <summary>
        /// Holds the format of the last loaded state, read before the component loaders run.
        /// </summary>
        public int SaveStateFormat = Format;
        public int FrameCounter { get; set; }

        public string Name => "DefaultCore";

        RenderVideoCallback renderVideo;
        InputStateCallback inputState;
        /// <summary>
        /// Pad bytes for the current frame, read by the getInput lambda built in Init.
        /// </summary>
        int inputs;
        // One scanline in sixteenths of a CPU unit, and the fraction carried between lines.
        int lineUnits16, lineFraction;
        /// <summary>
        /// The array given to LoadRom is kept as is, not copied, so SaveState can write the whole
        /// image.
        /// </summary>
        byte[] romData;
        string romName;

        /// <summary>
        /// Must run before any other member, since they all use the objects built here.
        /// </summary>
        public void Init()
        {
            bus = new Bus { core = this, mem = new Memory() };
            SetTiming(TVType.NTSC);
            cpu = bus.cpu = new Cpu(this);
            ppu = bus.ppu = new PPU(this);
            // Unity's output rate is read here, on the main thread.
            apu = bus.apu = new APU(bus, UnityEngine.AudioSettings.outputSampleRate);
            input = bus.input = new Input();
            input.getColor = ppu.GetColor;
            // Port i gets byte i of inputs: with 0x0201, port 0 reads 0x01 and port 1 reads 0x02.
            input.getInput = i => (inputs >> (i << 3)) & 0xFF;
        }

        public void DeInit()
        {
            // Frees the unmanaged PRG and CHR blocks of any open ROM.
            CloseRom();
        }

        public void SetInputStateCallback(InputStateCallback callback)
        {
            inputState = callback;
        }

        public void SetMousePosCallback(MousePosCallback callback)
        {
            input.mousePosCallback = callback;
        }

        public void SetRenderVideoCallback(RenderVideoCallback callback)
        {
            renderVideo = callback;
        }

        public void GetVideoInfo(ref VideoInfo info)
        {
            info.width = PPU.WIDTH;
            info.height = PPU.HEIGHT;
            info.spCount = PPU.SPRITE_COUNT * 2;
        }

        public void SetSpeed(float speed)
        {
            apu.SetSpeed(speed);
        }

        void SetTiming(TVType mode)
        {
            var info = TVInfo.RegionInfos[mode];
            // A line of 113.6667 cycles gives 1819 sixteenths, of which the whole part is 113.
            lineUnits16 = (int)Math.Round(info.CyclesPerScanline * 16);
            CyclesPerScanline = lineUnits16 >> 4;
            ScanlinesPerFrame = info.ScanlinesPerFrame;
            ScanlinesOfVBLANK = info.ScanlinesOfVBLANK;
        }

        public void SetTVMode(TVType tvMode)
        {
            SetTiming(tvMode);
            ppu.SetTVMode();
            // Any mode other than PAL or DENDY gets the third clock value.
            apu.SetClock(tvMode == TVType.PAL ? 1662607 : tvMode == TVType.DENDY ? 1773448 : 1789773);
        }

        public void SetInputType(InputType port1, InputType port2)
        {
            input.SetDeviceType(port1, port2);
        }

        /// <summary>
        /// Bits 0-7 and 8-15 are the pads; bit 16 asks for a soft reset and bit 17 for a hard one
        /// (movie commands). The frame ends after the last visible line, when its tiles are done.
        /// </summary>
        public void RunFrame(int inputs = 0)
        {
            if (cartrige == null)
                return;
            // Bit 17 wins if both bits are set; FrameCounter is saved around the reset because
            // Reset zeroes it.
            if ((inputs & 0x30000) != 0)
            {
                int frame = FrameCounter;
                if ((inputs & 0x20000) != 0) Reset();
                else cpu.Reset();
                FrameCounter = frame;
            }
            this.inputs = inputs;
            for (int n = 0; n < ScanlinesPerFrame; n++)
            {
                // With 1819 sixteenths, line one runs 113 cycles and keeps 11; line two sums 1830,
                // runs 114 and keeps 6.
                lineFraction += lineUnits16;
                CyclesPerScanline = lineFraction >> 4;
                lineFraction &= 15;
                long start = cpu.cycle;
                cpu.RunScanline();
                // The APU gets the cycles actually run, which can exceed CyclesPerScanline when
                // the last instruction overruns or a DMA adds cycles.
                apu.Clock((int)(cpu.cycle - start));
                // A true result raises NMI only after the whole line has run.
                if (ppu.RunScanline())
                    cpu.NMIHandler();
                cpu.IrqSync();
                if (state == STATE.STOP)
                    throw new Exception($"CPU stopped at opcode {cpu.currentOpcode:X2} near {cpu.pc:X4}");
            }
            renderVideo?.Invoke(ppu.buffer, ppu.tileCount, ppu.palette, ppu.mask.x, ppu.mask.y);
            FrameCounter++;
        }

        public int ReadAudioData(float[] data, bool stereo = false)
        {
            return apu.ReadAudioData(data, stereo);
        }

        /// <summary>
        /// Requires a loaded ROM, since bus.mapper is reset too; lineFraction is zeroed so line
        /// timing starts fresh.
        /// </summary>
        public void Reset()
        {
            bus.mem.Reset();
            ppu.Reset();
            ppu.SetTVMode();
            bus.mapper.Reset();
            input.Reset();
            apu.Reset();
            cpu.Reset();
            lineFraction = 0;
            FrameCounter = 0;
            state = STATE.RUN;
        }

        public bool LoadRom(byte[] data, string romName, out TVType region)
        {
            region = TVType.NTSC;
            // The old ROM is freed first, so a rejected image leaves no ROM open.
            CloseRom();
            if (data == null || data.Length < 16 || data[0] != 'N' || data[1] != 'E' || data[2] != 'S' || data[3] != 0x1A)
                return false;
            // NES 2.0 marks bits 2-3 of byte 7 as binary 10.
            bool nes2 = (data[7] & 0x0C) == 0x08;
            // Old dumps carry text such as "DiskDude!" in bytes 7-15; then byte 7 is not a flag.
            bool junk = !nes2 && (data[12] | data[13] | data[14] | data[15]) != 0;
            var c = new Cartridge
            {
                mapper = (data[6] >> 4) | (junk ? 0 : data[7] & 0xF0),
                mirroring = (data[6] & 8) != 0 ? MIRRORING.FOUR_SCREEN : (data[6] & 1) != 0 ? MIRRORING.VERTICAL : MIRRORING.HORIZONTAL,
                save_ram_present = (data[6] & 2) != 0,
                prg_rom_pages = data[4],
                chr_pages = data[5],
                is_chrRam = data[5] == 0
            };
            c.prg_roms_4Kpages = c.prg_rom_pages * 4;
            // CPROM and UNROM 512 switch CHR RAM larger than 8K.
            c.chr_1Kpages = !c.is_chrRam ? c.chr_pages * 8 : c.mapper == 13 ? 16 : c.mapper == 30 ? 32 : 8;
            // Bit 2 of byte 6 marks a 512-byte block before PRG, which is skipped.
            int prgStart = 16 + ((data[6] & 4) != 0 ? 512 : 0);
            int prgSize = c.prg_rom_pages << 14, chrSize = c.chr_pages << 13;
            // PRG is in 16K pages and CHR in 8K pages: 2 and 1 need 16 + 32768 + 8192 = 40976
            // bytes.
            if (prgSize == 0 || data.Length < prgStart + prgSize + chrSize)
                return false;
            // NES 2.0 casts the low two bits of byte 12 straight to TVType; iNES uses bit 0 of
            // byte 9 unless the header has junk.
            region = nes2 ? (TVType)(data[12] & 3) : !junk && (data[9] & 1) != 0 ? TVType.PAL : TVType.NTSC;

            c.prg_rom = Marshal.AllocHGlobal(prgSize);
            Marshal.Copy(data, prgStart, c.prg_rom, prgSize);
            c.chr_rom = Marshal.AllocHGlobal(c.chr_1Kpages << 10);
            if (c.is_chrRam)
                Marshal.Copy(new byte[c.chr_1Kpages << 10], 0, c.chr_rom, c.chr_1Kpages << 10);
            else
                Marshal.Copy(data, prgStart + prgSize, c.chr_rom, chrSize);

            // Cartridge and ROM fields are set before Mapper.Create receives this core.
            cartrige = bus.cartrige = c;
            romData = data;
            this.romName = romName;
            try
            {
                bus.mapper = Mapper.Create(this);
            }
            catch
            {
                // A failed mapper frees the new memory, then the exception is passed on.
                CloseRom();
                throw;
            }
            bus.mapper.Reset();
            state = STATE.RUN;
            return true;
        }

        public void CloseRom()
        {
            // A null check lets this run with no ROM open.
            if (cartrige != null)
            {
                Marshal.FreeHGlobal(cartrige.prg_rom);
                Marshal.FreeHGlobal(cartrige.chr_rom);
            }
            cartrige = bus.cartrige = null;
            bus.mapper = null;
            // Drops queued audio of the closed ROM.
            apu.ClearBuffer();
        }

        public byte PeekMemory(ushort address)
        {
            return bus.PeekMemory8(address);
        }

        public void WriteMemory(ushort address, byte value)
        {
            // Goes through the full write path, so registers, DMA and mapper all react.
            bus.WriteMemory8(address, value);
        }

        /// <summary>
        /// Layout: format, ROM name, ROM image, frame counter, line fraction, CHR RAM, then CPU,
        /// PPU, memory, mapper and APU.
        /// </summary>
        public byte[] SaveState()
        {
            // Null when no ROM is open.
            if (cartrige == null)
                return null;
            using (var ms = new MemoryStream())
            using (var w = new BinaryWriter(ms))
            {
                w.Write(Format);
                // BinaryWriter prefixes the string with its length; a null name is stored empty.
                w.Write(romName ?? string.Empty);
                w.Write(romData.Length);
                w.Write(romData);
                w.Write(FrameCounter);
                w.Write(lineFraction);
                // CHR ROM is restored from the image, so only CHR RAM is written.
                if (cartrige.is_chrRam)
                {
                    var chr = new byte[cartrige.chr_1Kpages << 10];
                    Marshal.Copy(cartrige.chr_rom, chr, 0, chr.Length);
                    w.Write(chr);
                }
                cpu.SaveState(w);
                ppu.SaveState(w);
                bus.mem.SaveState(w);
                bus.mapper.SaveState(w);
                apu.SaveState(w);
                w.Flush();
                return ms.ToArray();
            }
        }

        public int LoadState(byte[] data, out string romName, long index = 0)
        {
            using (var ms = new MemoryStream(data))
            using (var r = new BinaryReader(ms))
            {
                // index lets the state start inside a larger buffer; the return value counts the
                // bytes read from there.
                ms.Position = index;
                SaveStateFormat = r.ReadInt32();
                romName = r.ReadString();
                var rom = r.ReadBytes(r.ReadInt32());
                // The stored image replaces any open ROM, and the header region is ignored.
                if (!LoadRom(rom, romName, out _))
                    throw new InvalidDataException("The save state holds no valid rom.");
                // Reset zeroes FrameCounter and lineFraction, so the saved values are read after
                // it.
                Reset();
                FrameCounter = r.ReadInt32();
                lineFraction = r.ReadInt32();
                if (cartrige.is_chrRam)
                {
                    var chr = r.ReadBytes(cartrige.chr_1Kpages << 10);
                    Marshal.Copy(chr, 0, cartrige.chr_rom, chr.Length);
                }
                // Components must read in the same order SaveState wrote them.
                cpu.LoadState(r);
                ppu.LoadState(r);
                bus.mem.LoadState(r);
                bus.mapper.LoadState(r);
                apu.LoadState(r);
                return (int)(ms.Position - index);
            }
        }
    }
}
