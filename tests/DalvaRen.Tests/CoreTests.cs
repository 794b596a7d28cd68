/*
 * Assembles small iNES images in memory, boots each through Core in the order Boot fixes, then
 * runs whole frames and checks work RAM, the tiles and palette given to the render callback, audio
 * samples, mapper CHR reads and cartridge header fields. Rom puts the reset code in the last 8K of
 * PRG with fixed vectors, and Loop ends the code with a jump to itself so the CPU never runs past
 * it. MarkBanks tags the start of each bank, so one byte read at a CPU or PPU address names the
 * bank mapped there. Most tests have the 6502 program write the registers; some write them
 * directly with WriteMemory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DalvaRen.DefaultCore;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>
    /// Drives Core as Engine does, on tiny ROMs assembled here. Reset code sits at $E000, the NMI
    /// handler at $E100 and the IRQ handler at $E200 (all in the last 8K of PRG).
    /// </summary>
    public class CoreTests
    {
        /// <summary>
        /// Lays out a 16-byte header, then PRG, then CHR. The mapper number is split into nibbles:
        /// mapper 23 ($17) puts $70 in byte 6 and $10 in byte 7.
        /// </summary>
        static byte[] Rom(byte[] reset, byte[] nmi = null, byte[] irq = null, int mapper = 0, int prgBanks = 1, int chrBanks = 1, int flags6 = 0)
        {
            var d = new byte[16 + prgBanks * 16384 + chrBanks * 8192];
            "NES\x1A".Select(c => (byte)c).ToArray().CopyTo(d, 0);
            d[4] = (byte)prgBanks;
            d[5] = (byte)chrBanks;
            d[6] = (byte)(flags6 | (mapper & 0x0F) << 4);
            d[7] = (byte)(mapper & 0xF0);
            // Start of the last 8K of PRG, which the CPU sees at $E000. With one 16K bank it is 16
            // + 16384 - 8192 = 8208, so NMI code lands at $E100 and IRQ code at $E200.
            int last = 16 + prgBanks * 16384 - 8192;
            reset.CopyTo(d, last);
            nmi?.CopyTo(d, last + 0x100);
            irq?.CopyTo(d, last + 0x200);
            // The last six PRG bytes are the vectors, low byte first: NMI $E100, reset $E000, IRQ
            // $E200.
            int v = 16 + prgBanks * 16384 - 6;
            new byte[] { 0x00, 0xE1, 0x00, 0xE0, 0x00, 0xE2 }.CopyTo(d, v);
            return d;
        }

        /// <summary>
        /// Appends JMP to itself; code starts at $E000.
        /// </summary>
        static byte[] Loop(params byte[] code) => code.Concat(new byte[] { 0x4C, (byte)code.Length, 0xE0 }).ToArray();

        /// <summary>
        /// Any ROM that fails to load fails the test here, before Reset.
        /// </summary>
        static Core Boot(byte[] rom, RenderVideoCallback render = null)
        {
            var core = new Core();
            core.Init();
            core.SetRenderVideoCallback(render ?? ((d, n, p, x, y) => { }));
            core.SetInputType(InputType.Gamepad, InputType.Gamepad);
            Assert.True(core.LoadRom(rom, "test.nes", out _));
            core.SetTVMode(TVType.NTSC);
            core.Reset();
            return core;
        }

        /// <summary>
        /// Puts tile 1 at pixel 24,16 and writes $C0 to the first attribute byte. Its top two bits
        /// cover the bottom-right 16x16 of the first 32x32 area, where 24,16 lies, which gives
        /// palette 3.
        /// </summary>
        static readonly byte[] PpuProgram = Loop(
            0x78, 0xA2, 0xFF, 0x9A,                                     // SEI; LDX #$FF; TXS
            0xA9, 0x3F, 0x8D, 0x06, 0x20, 0xA9, 0x00, 0x8D, 0x06, 0x20, // PPU address $3F00
            0xA9, 0x0F, 0x8D, 0x07, 0x20, 0xA9, 0x21, 0x8D, 0x07, 0x20, // palette 0F 21
            0xA9, 0x20, 0x8D, 0x06, 0x20, 0xA9, 0x43, 0x8D, 0x06, 0x20, // $2043: row 2, column 3
            0xA9, 0x01, 0x8D, 0x07, 0x20,                               // tile 1
            0xA9, 0x23, 0x8D, 0x06, 0x20, 0xA9, 0xC0, 0x8D, 0x06, 0x20, // attribute $23C0
            0xA9, 0xC0, 0x8D, 0x07, 0x20,                               // palette 3 there
            0xA9, 0x00, 0x8D, 0x05, 0x20, 0x8D, 0x05, 0x20,             // scroll 0,0
            0xA9, 0x80, 0x8D, 0x00, 0x20,                               // NMI on
            0xA9, 0x08, 0x8D, 0x01, 0x20);                              // background on

        /// <summary>
        /// After the strobe, the first $4016 read has pad 1's A button in bit 0.
        /// </summary>
        static readonly byte[] PadNmi =
        {
            0xE6, 0x10,                                                 // INC $10 (frames)
            0xA9, 0x01, 0x8D, 0x16, 0x40, 0xA9, 0x00, 0x8D, 0x16, 0x40, // strobe pads
            0xAD, 0x16, 0x40, 0x29, 0x01, 0x85, 0x11,                   // $11 = button A
            0x40                                                        // RTI
        };

        static byte[] PpuRom()
        {
            var rom = Rom(PpuProgram, PadNmi);
            // CHR begins after the header and the single 16K PRG bank. Tile 1 takes 16 bytes:
            // plane 0 in bytes 0-7 and plane 1 in bytes 8-15, so byte 15 is row 7 of plane 1.
            int chr = 16 + 16384 + 16;                                  // tile 1
            rom[chr] = 0x80;                                            // row 0, plane 0: left pixel
            rom[chr + 15] = 0x01;                                       // row 7, plane 1: right pixel
            return rom;
        }

        [Fact]
        public void RunFrameShowsTilesCountsFramesAndReadsPad()
        {
            var tiles = new List<TileData>();
            byte[] palette = null;
            var core = Boot(PpuRom(), (d, n, p, x, y) => { tiles = d.Take(n).ToList(); palette = p; });
            core.RunFrame(0);
            core.RunFrame(0);
            Assert.Equal(2, core.FrameCounter);
            Assert.Equal(1, core.PeekMemory(0x10));                    // NMI of frame 1 ran in frame 2
            Assert.Equal(0, core.PeekMemory(0x11));
            var tile = Assert.Single(tiles, t => t.low != 0);
            // Row 2, column 3 in 8-pixel tiles gives x 24, y 16.
            Assert.Equal((24, 16, 3, true), (tile.x, tile.y, tile.palette, tile.isBg));
            Assert.Equal(1, tile.GetColor(0, 0));
            Assert.Equal(2, tile.GetColor(7, 7));
            Assert.Equal(0x21, palette[1]);
            core.RunFrame(1);                                           // pad 1, button A
            Assert.Equal(1, core.PeekMemory(0x11));
            // Bits 8 and up belong to pad 2, and the NMI reads only pad 1, so $11 drops back to 0.
            core.RunFrame(1 << 8);                                      // pad 2 only
            Assert.Equal(0, core.PeekMemory(0x11));
        }

        [Fact]
        public void SaveStateRestoresOnLiveCoreAndAfterCloseRom()
        {
            TileData[] frame = null;
            RenderVideoCallback render = (d, n, p, x, y) => frame = d.Take(n).ToArray();
            var core = Boot(PpuRom(), render);
            for (int i = 0; i < 5; i++) core.RunFrame(i & 1);
            // Saved after five frames with A toggled each frame; expected is taken two frames
            // later so that a restore can be checked against it.
            var state = core.SaveState();
            core.RunFrame(0);
            core.RunFrame(0);
            var expected = (core.FrameCounter, core.PeekMemory(0x10));
            var tiles = frame;

            core.WriteMemory(0x10, 0x99);
            var prefixed = new byte[] { 1, 2, 3 }.Concat(state).ToArray();
            // Reading starts at offset 3, past the three junk bytes, and the return value is the
            // count of bytes consumed, here the whole state; the ROM name and the frame counter
            // come back from the state.
            Assert.Equal(state.Length, core.LoadState(prefixed, out var name, 3));
            Assert.Equal("test.nes", name);
            Assert.Equal(5, core.FrameCounter);
            core.RunFrame(0);
            core.RunFrame(0);
            Assert.Equal(expected, (core.FrameCounter, core.PeekMemory(0x10)));

            // After CloseRom, and on a core that never loaded a ROM, the state alone must run the
            // same two frames and render the same tiles.
            core.CloseRom();
            var fresh = new Core();
            fresh.Init();
            fresh.SetRenderVideoCallback(render);
            foreach (var c in new[] { core, fresh })
            {
                c.LoadState(state, out _);
                c.RunFrame(0);
                c.RunFrame(0);
                Assert.Equal(expected, (c.FrameCounter, c.PeekMemory(0x10)));
                Assert.Equal(tiles, frame);
            }
        }

        [Fact]
        public void PulseToneGivesSamples()
        {
            // Period $0FD gives 1789773 / (16 × 254) ≈ 440 Hz at the NTSC CPU clock.
            var core = Boot(Rom(Loop(
                0xA9, 0x01, 0x8D, 0x15, 0x40,                           // enable pulse 1
                0xA9, 0xBF, 0x8D, 0x00, 0x40,                           // duty 2, constant volume 15
                0xA9, 0xFD, 0x8D, 0x02, 0x40,                           // period $0FD (about 440 Hz)
                0xA9, 0x00, 0x8D, 0x03, 0x40)));
            core.RunFrame();
            core.RunFrame();
            var data = new float[1024];
            // All 1024 floats are filled after two frames. Left and right are interleaved, so
            // samples 100 and 101 are one pair.
            int n = core.ReadAudioData(data, true);
            Assert.Equal(1024, n);
            Assert.Equal(data[100], data[101]);                         // stereo pairs
            Assert.True(data.Max() - data.Min() > 0.1f);
        }

        [Fact]
        public void ApuFrameIrqFiresEvery29830CyclesUntilRead()
        {
            // The handler's $4015 read acknowledges the frame IRQ so it does not fire again at
            // once; CLI is the whole main loop.
            var core = Boot(Rom(Loop(0x58), irq: new byte[] { 0xE6, 0x10, 0xAD, 0x15, 0x40, 0x40 })); // CLI; IRQ: INC $10, LDA $4015
            for (int i = 0; i < 4; i++) core.RunFrame();
            // Four frames are about 4 × 29781 = 119124 CPU cycles: room for three IRQs 29830
            // cycles apart, but not the fourth at 119320.
            Assert.Equal(3, core.PeekMemory(0x10));
        }

        [Theory]
        [InlineData(2, 0x12)]                                           // UxROM: 16K bank 2
        [InlineData(27, 0x11)]                                          // VRC boards: 8K bank 2
        [InlineData(116, 0x11)]
        public void PrgBankWriteSwitchesBanks(int mapper, int expected)
        {
            // The program writes 2 to $8000 and stores what $8000 then reads in $00.
            var rom = Rom(Loop(0xA9, 0x02, 0x8D, 0x00, 0x80, 0xAD, 0x00, 0x80, 0x85, 0x00), mapper: mapper, prgBanks: 4);
            // An 8K bank 2 starts at offset 16384, the same byte as 16K bank 1, hence $11 for the
            // 8K mappers. Bank 3, the last, holds the code.
            for (int b = 0; b < 3; b++) rom[16 + b * 16384] = (byte)(0x10 + b);
            var core = Boot(rom);
            Assert.Equal(0x10, core.PeekMemory(0x8000));
            core.RunFrame();
            Assert.Equal(expected, core.PeekMemory(0x00));
            Assert.Equal(expected, core.PeekMemory(0x8000));
        }

        [Fact]
        public void Mmc3SwitchesBanksAndGuardsWorkRam()
        {
            // The program stores what $6000 reads with work RAM off in $00 and with it on in $01;
            // so $55 must not come back, while $66 must.
            var rom = Rom(Loop(
                0xA9, 0x06, 0x8D, 0x00, 0x80, 0xA9, 0x01, 0x8D, 0x01, 0x80, // R6 = 8K bank 1 at $8000
                0xA9, 0x00, 0x8D, 0x01, 0xA0,                           // $A001 = 0: work RAM off
                0xA9, 0x55, 0x8D, 0x00, 0x60, 0xAD, 0x00, 0x60, 0x85, 0x00,
                0xA9, 0x80, 0x8D, 0x01, 0xA0,                           // work RAM on
                0xA9, 0x66, 0x8D, 0x00, 0x60, 0xAD, 0x00, 0x60, 0x85, 0x01), mapper: 4, prgBanks: 3);
            rom[16 + 8192] = 0x33;
            // 8K bank 4 of six is the one mapped at $C000.
            rom[16 + 4 * 8192] = 0x44;                                  // second-to-last 8K bank of 48K
            var core = Boot(rom);
            core.RunFrame();
            Assert.Equal(0x33, core.PeekMemory(0x8000));
            Assert.Equal(0x44, core.PeekMemory(0xC000));
            Assert.NotEqual(0x55, core.PeekMemory(0x00));
            Assert.Equal(0x66, core.PeekMemory(0x01));
        }

        [Fact]
        public void Vrc4CycleIrqCountsCpuCycles()
        {
            // Reload 0 in cycle mode: one IRQ every 256 CPU cycles, about 116 a frame.
            var core = Boot(Rom(Loop(
                0xA9, 0x40, 0x8D, 0x17, 0x40,                           // no APU frame IRQ
                0xA9, 0x00, 0x8D, 0x00, 0xF0, 0x8D, 0x01, 0xF0,
                0xA9, 0x07, 0x8D, 0x02, 0xF0, 0x58),
                irq: new byte[] { 0xE6, 0x10, 0x8D, 0x03, 0xF0, 0x40 }, mapper: 23, prgBanks: 4));
            // $F002 = 7 enables the IRQ in cycle mode, and the handler's $F003 write acknowledges
            // it; 29781 / 256 ≈ 116, and the range allows for start-up.
            core.RunFrame();
            Assert.InRange(core.PeekMemory(0x10), 105, 125);
        }

        [Fact]
        public void Mmc5CombinedChrRegisterKeepsEightKMode()
        {
            // The write comes while CHR is in 8K mode, so bank 0 stays mapped: $1000 reads offset
            // 4096 ($22), and $0000 reads 0 rather than the $11 of 1K page 1.
            var rom = Rom(Loop(0xA9, 0x01, 0x8D, 0x28, 0x51), mapper: 5, prgBanks: 2); // $5128 = 1 in 8K mode
            rom[16 + 32768 + 1024] = 0x11;
            rom[16 + 32768 + 4096] = 0x22;
            var core = Boot(rom);
            core.RunFrame();
            Assert.Equal((0, 0x22), (core.bus.mapper.ReadChr(0x0000), core.bus.mapper.ReadChr(0x1000)));
        }

        [Fact]
        public void Mapper15UnromModeFixesLastBankOfItsBlock()
        {
            var rom = Rom(Loop(0xA9, 0x01, 0x8D, 0x01, 0x80), mapper: 15, prgBanks: 16); // mode 1, bank 1
            for (int b = 0; b < 16; b++)
            {
                // Each bank gets a copy of the last one, so the code and vectors are there
                // whatever is mapped; its first byte is then set to the bank number.
                Array.Copy(rom, 16 + 15 * 16384, rom, 16 + b * 16384, 16384);
                rom[16 + b * 16384] = (byte)b;
            }
            var core = Boot(rom);
            core.RunFrame();
            // Mode 1 fixes $C000 to the last bank of the 128K block that holds bank 1: 1 | 7 = 7.
            Assert.Equal((1, 7), (core.PeekMemory(0x8000), core.PeekMemory(0xC000)));
        }

        [Theory]
        [InlineData(0x78, 0)]                                           // SEI: the IRQ waits
        [InlineData(0x58, 2)]                                           // CLI: every 101 scanlines
        public void BandaiTimerIrqHonoursMaskAndLatch(byte flagOp, int irqs)
        {
            // The handler re-enables the timer after counting. With 101 lines between IRQs, a
            // 262-line frame has room for two (202 lines) but not three (303).
            var core = Boot(Rom(Loop(
                flagOp, 0xA9, 0x40, 0x8D, 0x17, 0x40,                   // no APU frame IRQ
                0xA9, 0x08, 0x8D, 0x01, 0x20,                           // background on
                0xA9, 0x64, 0x8D, 0x0B, 0x80,                           // latch 100
                0xA9, 0x01, 0x8D, 0x0A, 0x80),                          // enable
                irq: new byte[] { 0xE6, 0x10, 0xA9, 0x01, 0x8D, 0x0A, 0x80, 0x40 }, mapper: 16, prgBanks: 2));
            core.RunFrame();
            Assert.Equal(irqs, core.PeekMemory(0x10));
        }

        [Fact]
        public void StatusReadClearsVblank()
        {
            // BIT/BPL spins until v-blank sets bit 7 of $2002. That read clears the bit, so the
            // LDA right after must read 0.
            var core = Boot(Rom(Loop(0x2C, 0x02, 0x20, 0x10, 0xFB, 0xAD, 0x02, 0x20, 0x85, 0x00))); // wait for v-blank, read again
            core.RunFrame();
            core.RunFrame();
            Assert.Equal(0, core.PeekMemory(0x00));
        }

        [Fact]
        public void LeftClippingLeavesSpriteZeroHitRightOfColumnEight()
        {
            int Polls(byte mask)
            {
                var rom = Rom(Loop(
                    0x2C, 0x02, 0x20,                                   // takes the hit flag left from power-on
                    0xA9, 0x00, 0x8D, 0x03, 0x20,                       // OAM address 0
                    0xA9, 0x20, 0x8D, 0x04, 0x20, 0xA9, 0x01, 0x8D, 0x04, 0x20, // sprite 0: y 32, tile 1
                    0xA9, 0x00, 0x8D, 0x04, 0x20, 0xA9, 0xC8, 0x8D, 0x04, 0x20, // attributes 0, x 200
                    0xA9, mask, 0x8D, 0x01, 0x20,
                    0xE6, 0x00, 0x2C, 0x02, 0x20, 0x50, 0xF9));          // INC $00 until the hit
                // Both planes of tile 1 are all set, so sprite 0 is opaque over its whole 8×8.
                for (int i = 0; i < 16; i++) rom[16 + 16384 + 16 + i] = 0xFF;
                var core = Boot(rom);
                core.RunFrame();
                return core.PeekMemory(0x00);
            }
            // $1E shows the left 8 pixels and $18 hides them. Sprite 0 at x 200 is far to the
            // right of that strip, so the hit must come after the same number of polls either way.
            Assert.Equal(Polls(0x1E), Polls(0x18));                     // clipping off, on
        }

        [Fact]
        public void UnofficialTopSkipsItsOperand()
        {
            // $FC takes a two-byte operand; if it were shorter, the operand bytes would run as
            // code before STA.
            var core = Boot(Rom(Loop(0xA9, 0x42, 0xFC, 0x00, 0x02, 0x85, 0x00))); // LDA #$42; NOP $0200,X; STA $00
            core.RunFrame();
            Assert.Equal(0x42, core.PeekMemory(0x00));
        }

        [Fact]
        public void HeaderGivesMirroringRegionTrainerAndMapper()
        {
            // flags6 $03 sets vertical mirroring (bit 0) and battery RAM (bit 1).
            var rom = Rom(Loop(0xA9, 0x07, 0x85, 0x00), flags6: 0x03);   // vertical, battery
            // The 512 trainer bytes go after the header, and flags6 bit 2 marks them; the code
            // must still run from the same place.
            var withTrainer = rom.Take(16).Concat(new byte[512]).Concat(rom.Skip(16)).ToArray();
            withTrainer[6] |= 4;
            withTrainer[9] = 1;                                         // iNES PAL
            var core = Boot(withTrainer);
            Assert.Equal(MIRRORING.VERTICAL, core.cartrige.mirroring);
            Assert.True(core.cartrige.save_ram_present);
            core.RunFrame();
            Assert.Equal(7, core.PeekMemory(0x00));
            Assert.True(core.LoadRom(withTrainer, "t", out var region));
            Assert.Equal(TVType.PAL, region);

            // $08 in byte 7 marks NES 2.0, whose byte 12 gives the region.
            rom[7] = 0x08; rom[12] = 3;                                 // NES 2.0, Dendy
            Assert.True(core.LoadRom(rom, "t", out region));
            Assert.Equal(TVType.DENDY, region);
            // With 'D' in byte 12 the header counts as junk and byte 7 is ignored; otherwise $40
            // there would make the mapper 64.
            rom[7] = 0x40; rom[12] = (byte)'D';                         // junk in bytes 7-15
            Assert.True(core.LoadRom(rom, "t", out region));
            Assert.Equal(0, core.cartrige.mapper);
        }

        [Fact]
        public void BadImagesAndUnknownMappersFail()
        {
            var core = new Core();
            core.Init();
            var rom = Rom(Loop());
            // One byte too few at the front breaks the magic, and at the end leaves the image
            // short of the sizes in its header; both return false, while an unsupported mapper
            // throws.
            Assert.False(core.LoadRom(rom.Skip(1).ToArray(), "t", out _));
            Assert.False(core.LoadRom(rom.Take(rom.Length - 1).ToArray(), "t", out _));
            var e = Assert.Throws<Exception>(() => core.LoadRom(Rom(Loop(), mapper: 99), "t", out _));
            Assert.Equal("Mapper 99 has not been supported yet!", e.Message);
            core.RunFrame();                                            // no rom: nothing runs
            Assert.Equal(0, core.FrameCounter);
        }
    

        [Theory]
        [InlineData(18, 0xF002, 0, MIRRORING.HORIZONTAL, 0x2000)]
        [InlineData(18, 0xF002, 1, MIRRORING.VERTICAL, 0x2000)]
        [InlineData(18, 0xF002, 3, MIRRORING.ONE_SCREEN, 0x2400)]
        [InlineData(64, 0xA000, 0, MIRRORING.VERTICAL, 0x2000)]
        [InlineData(64, 0xA000, 1, MIRRORING.HORIZONTAL, 0x2000)]
        [InlineData(71, 0x9000, 0x00, MIRRORING.ONE_SCREEN, 0x2000)]
        [InlineData(71, 0x9000, 0x10, MIRRORING.ONE_SCREEN, 0x2400)]
        public void MapperMirroringRegister(int mapper, int address, int data, MIRRORING mirroring, int nametable)
        {
            // One write to the mapper's register must set both the mirroring and mirroringBase,
            // the nametable address in use; e.g. mapper 18 with 3 gives one screen at $2400, and
            // mapper 71 picks $2000 or $2400 with bit 4.
            var core = Boot(Rom(Loop(), mapper: mapper, prgBanks: 4));
            core.WriteMemory((ushort)address, (byte)data);
            Assert.Equal((mirroring, nametable), (core.cartrige.mirroring, core.cartrige.mirroringBase));
        }

        /// <summary>
        /// Marks the first byte of each 8K PRG bank but the last (0x10 + bank) and of each 1K CHR
        /// page (0x20 + page).
        /// </summary>
        static byte[] MarkBanks(byte[] rom, int prgBanks)
        {
            // Stops before the last 8K bank, which holds the code and vectors; prgBanks 4 marks
            // banks 0-6 as $10-$16.
            for (int b = 0; b < prgBanks * 2 - 1; b++) rom[16 + b * 8192] = (byte)(0x10 + b);
            // Walks 1K pages from the start of CHR to the end of the image; two 8K CHR banks give
            // pages $20-$2F.
            for (int p = 0; 16 + prgBanks * 16384 + p * 1024 < rom.Length; p++) rom[16 + prgBanks * 16384 + p * 1024] = (byte)(0x20 + p);
            return rom;
        }

        [Theory]
        [InlineData(0x78, 0, 0)]                                        // SEI: the IRQ waits
        [InlineData(0x58, 6, 7)]                                        // CLI: every $23 + 1 lines
        public void Mapper18KeepsBanksApartAndTimesIrqFromReload(byte flagOp, int min, int max)
        {
            // $E000-$E002 take the reload's nibbles, low first. $F000 = 5 restarts the counter and
            // $F001 = 5 turns it on, and the handler repeats both. At 36 lines per IRQ, a frame
            // holds 262 / 36 ≈ 7.3 periods, hence 6 or 7.
            var core = Boot(MarkBanks(Rom(Loop(
                flagOp, 0xA9, 0x40, 0x8D, 0x17, 0x40,                   // no APU frame IRQ
                0xA9, 0x03, 0x8D, 0x00, 0xE0, 0xA9, 0x02, 0x8D, 0x01, 0xE0, // reload $0123
                0xA9, 0x01, 0x8D, 0x02, 0xE0,
                0xA9, 0x05, 0x8D, 0x00, 0xF0, 0x8D, 0x01, 0xF0,             // restart; 8-bit, on
                0xA9, 0x08, 0x8D, 0x01, 0x20),                              // background on
                irq: new byte[] { 0xE6, 0x10, 0xA9, 0x05, 0x8D, 0x00, 0xF0, 0x8D, 0x01, 0xF0, 0x40 },
                mapper: 18, prgBanks: 4, chrBanks: 2), 4));
            core.RunFrame();
            core.RunFrame();
            int irqs = core.PeekMemory(0x10);
            // Two frames run first; only the IRQs taken in the third frame are counted.
            core.RunFrame();
            Assert.InRange(core.PeekMemory(0x10) - irqs, min, max);

            // Low and high halves of different registers are written interleaved, and each
            // register must keep its own value: $C000 shows bank 3, $A000 bank 2, CHR $0000 page 1
            // and $0400 page 5.
            core.WriteMemory(0x9000, 3);                                // PRG slot 2, low half
            core.WriteMemory(0xA002, 5); core.WriteMemory(0xA003, 0);   // CHR page 1 = 5
            core.WriteMemory(0x9001, 0);
            core.WriteMemory(0xA000, 1);                                // CHR page 0, low half
            core.WriteMemory(0x8002, 2); core.WriteMemory(0x8003, 0);   // PRG slot 1 = 2
            core.WriteMemory(0xA001, 0);
            Assert.Equal(0x13, core.PeekMemory(0xC000));
            Assert.Equal(0x12, core.PeekMemory(0xA000));
            Assert.Equal(0x21, core.bus.mapper.ReadChr(0x0000));
            Assert.Equal(0x25, core.bus.mapper.ReadChr(0x0400));
        }

        [Fact]
        public void Mapper32DecodesRegisterRangesAndFixesSecondLastBank()
        {
            var core = Boot(MarkBanks(Rom(Loop(), mapper: 32, prgBanks: 4, chrBanks: 2), 4));
            // These set 8K PRG at $8000, 8K PRG at $A000 and CHR page 3 ($0C00).
            core.WriteMemory(0x8000, 3);
            core.WriteMemory(0xA000, 4);
            core.WriteMemory(0xB003, 5);
            Assert.Equal(0x13, core.PeekMemory(0x8000));
            Assert.Equal(0x14, core.PeekMemory(0xA000));
            Assert.Equal(0x25, core.bus.mapper.ReadChr(0x0C00));
            // 3 sets bit 0 (horizontal) and bit 1 (mode 1). In mode 1 the bank written to $8000,
            // 2, shows at $C000, and $8000 is fixed to bank 6, the second-to-last of eight.
            core.WriteMemory(0x9000, 3);                                // mode 1, horizontal
            core.WriteMemory(0x8000, 2);
            Assert.Equal(MIRRORING.HORIZONTAL, core.cartrige.mirroring);
            Assert.Equal(0x16, core.PeekMemory(0x8000));
            Assert.Equal(0x12, core.PeekMemory(0xC000));
        }

        [Fact]
        public void Mapper41TakesHighChrBitsFromValueBits3And4()
        {
            var core = Boot(MarkBanks(Rom(Loop(), mapper: 41, prgBanks: 2, chrBanks: 8), 2));
            // $09 has 1 in bits 0-1 and 1 in bits 3-4, which add 4; 8K bank 5 begins at 1K page
            // 40, marked $20 + 40.
            core.WriteMemory(0x8000, 0x09);                             // CHR bank 4 + 1
            Assert.Equal(0x20 + 5 * 8, core.bus.mapper.ReadChr(0x0000));
        }
    }
}
