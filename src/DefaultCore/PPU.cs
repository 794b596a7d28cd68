/*
 * Emulates a picture unit one scanline at a time. The CPU-side register methods fill the scroll
 * and address latches (regT, regV, regX, regW) and the nametable, palette and sprite memories.
 * RunScanline is called once per line: it collects the tiles of each 8-line band into buffer, and
 * GetColor then resolves a pixel from that buffer. Visible lines run sprite-zero detection, sprite
 * collection, background collection and IncrementY, in that order; later lines raise and clear the
 * vblank flag and reload regV from regT. Every change of address bit 12 goes through a12, whose
 * rising edge ticks the mapper timer.
 */
using System;
using System.IO;
using UnityEngine;
using DalvaRen.Utils;
using System.Runtime.CompilerServices;
using Unity.IL2CPP.CompilerServices;


namespace DalvaRen.DefaultCore
{
    /// <summary>
    /// Null and bounds checks are turned off, so indexes must stay in range by construction, as the
    /// byte-typed sprite address and the masks on nametable and palette indexes keep them.
    /// </summary>
    [Il2CppSetOption(Option.NullChecks, false)]
    [Il2CppSetOption(Option.ArrayBoundsChecks, false)]
    public class PPU
    {   
        /// <summary>
        /// Size of the visible tile grid, 32 columns by 30 rows; _WIDTH is also the 32-byte step
        /// used when the address increment bit is set.
        /// </summary>
        public const int _WIDTH             = 32;
        public const int _HEIGHT            = 30;

        /// <summary>
        /// One extra column and row over the grid: a scrolled background row spans 33 tiles (coarse
        /// X to 31 in one table, then 0 to coarse X in the next), and buffer reserves WIDTH *
        /// HEIGHT background slots.
        /// </summary>
        public const int WIDTH              = 33;
        public const int HEIGHT             = 31;

        public const int SPRITE_COUNT       = 64;

        const int offset                    = 7;
        /// <summary>
        /// offsetMask picks the 0-7 position inside an 8-line band; segmentMask rounds a line down
        /// to its band start, e.g. 13 &amp; ~7 = 8.
        /// </summary>
        const int offsetMask                = 0x7;
        const int segmentMask               = ~0x7;
        
        long cycle;

        /// <summary>
        /// regV is the current VRAM address and regT the latch it reloads from; both use bits 0-4
        /// for coarse X, 5-9 for coarse Y, 10-11 for nametable select and 12-14 for fine Y. regX is
        /// fine X (0-7), and regW is the first/second write toggle shared by both address registers
        /// and cleared by a status read.
        /// </summary>
        int regT, regV;
        int regX, regW;

        /// <summary>
        /// Indexed by the cartridge's mirroring value in RunScanline to pick mask; on scanline 0
        /// its x is raised to at least 8 when either clipping flag is off.
        /// </summary>
        public readonly IntVector2[] masks = new IntVector2[]
        {
            new IntVector2(8, 0), // H
            new IntVector2(0, 8), // V
            new IntVector2(0, 0), // 1S0
            new IntVector2(0, 0)  // 1S1
        };

        /// <summary>
        /// Last value of VRAM address bit 12, kept so the a12 setter can spot a 0 to 1 edge.
        /// </summary>
        int _a12;

        // Control Register 1
        public bool NMI_output; // NMI at next v-blank
        public bool NMI_occurred; // VBLANK TRIGGERED
        public byte ppuMaster; // EXT pins

        // Master: 0 = Read backdrop from EXT pin; 1 = output color on EXT pins
        public int spriteSize;
        /// <summary>
        /// Pattern table bases, 0 or 0x1000, for background tiles and for 8x8 sprites.
        /// </summary>
        public int bgPatternTable;
        public int spPatternTable;
        /// <summary>
        /// Either 1 or 32 (_WIDTH): the step regV takes after each VRAM data access.
        /// </summary>
        public int ppuAddressIncrement;

        // Control Register 2
        public bool monochromeDisplay, noBackgroundClipping;
        public bool noSpriteClipping, backgroundVisible, spritesVisible;
        public int ppuColor; // 0 = Normal; 1 = Emphasize Red; 2 = Emphasize Green; 3 = Emphasize Blue

        /// <summary>
        /// Order in which RenderSprite queues sprites; it stays the identity order unless the
        /// cartridge mapper is 9 or 10.
        /// </summary>
        int[] spriteIndex = new int[SPRITE_COUNT];

        /// <summary>
        /// CPU cycle from which a status read reports sprite-zero hit. long.MaxValue means armed
        /// and not yet found this frame; long.MaxValue - 1 means already reported, which also stops
        /// RunScanline from checking again until scanline 0.
        /// </summary>
        long hitTime;

        // Status Register
        public int nameTableAddress;
        public int sprite0Hit;

        /// <summary>
        /// nameTables holds four 0x400-byte tables addressed through Mirroing; palette holds 32
        /// six-bit colour indexes into NES_PALETTE.
        /// </summary>
        public byte[] nameTables, spriteRam, palette;

        // Sprites
        public byte spriteRamAddress;

        /// <summary>
        /// Line about to be run by RunScanline; lines below ScanlinesOfVBLANK are drawn, and the
        /// frame's last line wraps it back to 0.
        /// </summary>
        public int currentScanline;
        public IntVector2 mask;

        readonly Bus bus;
        readonly Core core;

        /// <summary>
        /// Tiles queued for the frame so far, background rows and sprites mixed in queue order;
        /// tileCount is the fill level and is reset on FirstScanline.
        /// </summary>
        public TileData[] buffer;
        public int tileCount;

        // Memory cache
        byte vramIOCache;

        /// <summary>
        /// Sizes the memories and the tile buffer first, because Reset only clears these arrays and
        /// needs them to exist.
        /// </summary>
        public PPU(Core _core)
        {
            core = _core;
            bus = core.bus;

            nameTables = new byte[DataSize._4K];
            spriteRam = new byte[DataSize._256B];
            palette = new byte[DataSize._32B];
            // 33 * 31 = 1023 background slots plus 128 for sprites, since an 8x16 sprite queues
            // two tiles.
            buffer = new TileData[WIDTH * HEIGHT + SPRITE_COUNT * 2];
            Reset();
        }

        public int ScanlinesOfVBLANK => core.ScanlinesOfVBLANK;

        /// <summary>
        /// Reset and SetTVMode start here, just past the line that raises the vblank flag.
        /// </summary>
        public int FirstScanline => ScanlinesOfVBLANK + 1;

        public bool PPUON => backgroundVisible || spritesVisible;

        /// <summary>
        /// Setting a12 from 0 to 1 ticks the mapper timer; other transitions only store the value.
        /// Callers assign it both before and after changing regV so that a crossing into the 0x1000
        /// half is seen.
        /// </summary>
        public int a12
        {
            get => _a12;
            set
            {
                int prev = _a12;
                _a12 = value;

                if (prev == 0 && _a12 == 1)
                {
                    bus.mapper.TickTimer();
                }
            }
        }

        public void SetTVMode()
        {
            currentScanline = FirstScanline;
        }

        public void Reset()
        {
            for (int a = 0; a < nameTables.Length; a++)
            {
                nameTables[a] = 0x00;
            }

            for (int a = 0; a < spriteRam.Length; a++)
            {
                spriteRam[a] = 0x00;
            }

            for (int a = 0; a < palette.Length; a++)
            {
                palette[a] = 0x00;
            }

            regV = regT = regX = 0;
            regW = 0;
            _a12 = 0;

            NMI_output = false;
            NMI_occurred = false; // VBLANK TRIGGERED
            ppuMaster = 0xff; // EXT pins

            spriteSize = 8;
            bgPatternTable = 0;
            spPatternTable = 0;
            ppuAddressIncrement = 1;

            currentScanline = FirstScanline;

            spriteRamAddress = 0;

            backgroundVisible = false;
            spritesVisible = false;
            
            for (int a = 0; a < nameTables.Length; a++)
            {
                nameTables[a] = 0x00;
            }

            for (int a = 0; a < spriteRam.Length; a++)
            {
                spriteRam[a] = 0x00;
            }

            for (int a = 0; a < palette.Length; a++)
            {
                palette[a] = 0x00;
            }

            tileCount = 0;
        }

        public void Control_Register_1_Write(byte data)
        {
            // Bits 0-1 go to regT bits 10-11 (nametable select) while the 0x73ff mask keeps the
            // rest; e.g. data 0x02 gives 0x0800 | (regT & 0x73ff). Bit 4 selects background table
            // 0x1000, bit 3 sprite table 0x1000, bit 5 8x16 sprites, bit 2 the 32-byte step and
            // bit 7 the NMI enable.
            regT = ((data & 0x03) << 10) | (regT & 0x73ff);
            
            NMI_output                  = (data & 0x80) == 0x80;
            spriteSize                  = ((data & 0x20) == 0x20) ? 16 : 8;
            bgPatternTable              = (data & 0x10) << 8;
            spPatternTable              = (data & 0x08) << 9;
            ppuAddressIncrement         = ((data & 0x04) == 0x04) ? _WIDTH : 1;

            // 0xff marks the value as unset after Reset, so only the first write decides
            // ppuMaster, from bit 6 (0x40).
            if (ppuMaster == 0xff)
            {
                if ((data & 0x40) == 0x40)
                {
                    ppuMaster = 0;
                } 
                else ppuMaster = 1;
            }

        }

        public void Control_Register_2_Write(byte data)
        {
            // Rendering
            monochromeDisplay           = (data & 0x01) == 0x01;    
            // Bits 0-4 set greyscale, the two clipping flags and background and sprite visibility;
            // PPUON follows bits 3 and 4.
            noBackgroundClipping        = (data & 0x02) == 0x02;
            noSpriteClipping            = (data & 0x04) == 0x04;

            backgroundVisible           = (data & 0x08) == 0x08;
            spritesVisible              = (data & 0x10) == 0x10;
            ppuColor                    = data >> 5;
        }

        /// <summary>
        /// Builds bit 7 from the vblank flag and bit 6 from the sprite-zero hit, clearing the
        /// vblank flag and the write toggle as side effects. The hit bit shows once bus.cpu.cycle
        /// reaches hitTime; hitTime then moves to long.MaxValue - 1, so the hit is reported only
        /// once a frame.
        /// </summary>
        public byte Status_Register_Read()
        {
            byte data = 0;

            // The next scroll or address write is treated as a first write.
            regW = 0;

            if (NMI_occurred) data |= 0b10000000;
            NMI_occurred = false;
            if (bus.cpu.cycle >= hitTime)
            {
                data |= 0x40;
                hitTime = long.MaxValue - 1;
            }

            return data;
        }

        // Fourth Write
        public void VRAM_Address_Register_1_Write(byte data)
        {
            // The first write sets coarse X from the top five bits and fine X from the low three,
            // e.g. 0x7D gives coarse X 15 and regX 5. The second write keeps coarse X and the
            // nametable bits (0xc1f) and sets coarse Y from data >> 3 and fine Y from data & 7.
            if (regW == 0)
            {
                regT = (data >> 3) | (regT & 0x7fe0);
                regX = (data & offsetMask);
            } 
            else
            {
                regT = (regT & 0xc1f) | ((data >> 3) << 5) | ((data & 0x7) << 12);
            } 

            // Flips the toggle shared with VRAM_Address_Register_2_Write.
            regW ^= 1;  
        }

        // Fifth Write
        public void VRAM_Address_Register_2_Write(byte data)
        {     
            // The first write puts the low six bits into regT bits 8-13 and clears bit 14; the
            // second replaces the low byte and copies regT into regV.
            if (regW == 0)
            {
                regT = (regT & 0xff) | ((data & 0x3f) << 8);
            }
            else
            {
                regT = (regT & 0x7f00) | data;

                // a12 is set to the old bit 12 first and to the new one after the copy, so only a
                // 0 to 1 change across the copy ticks the mapper timer.
                a12 = (regV >> 12) & 0x1;
                regV = regT;

                a12 = (regV >> 12) & 0x1;
            }

            regW ^= 1;

        }
        
        /// <summary>
        /// Folds a 12-bit nametable offset into the storage actually used. Horizontal maps 0x400
        /// onto 0x000 and 0x800/0xc00 onto 0x400; vertical maps 0x800 onto 0x000 and 0xc00 onto
        /// 0x400. One-screen replaces bits 10-11 with mirroringBase, and any other mode leaves the
        /// offset across the full 4K. Example: horizontal 0xC25 becomes 0x425.
        /// </summary>
        int Mirroing(int address)
        {
            if (bus.cartrige.mirroring == MIRRORING.HORIZONTAL)
            {
                if ((address & 0xc00) == 0x400)
                {
                    address &= 0x3ff;
                }
                else if ((address & 0xc00) == 0x800 || (address & 0xc00) == 0xc00)
                {
                    address = 0x400 | (address & 0x3ff);
                }
            }
            else if (bus.cartrige.mirroring == MIRRORING.VERTICAL)
            {
                if ((address & 0xc00) == 0x800)
                {
                    address &= 0x3ff;
                }
                else if ((address & 0xc00) == 0xc00)
                {
                    address = 0x400 | (address & 0x3ff);
                }
            }
            else if (bus.cartrige.mirroring == MIRRORING.ONE_SCREEN)
            {
                address = (address & 0x3ff) | (bus.cartrige.mirroringBase & 0xc00);
            }

            return address;
        }

        /// <summary>
        /// Routes the write by regV: below 0x2000 to the mapper's pattern memory, 0x2000-0x2fff to
        /// the mirrored nametables, and 0x3f00-0x3fff to palette. Other addresses store nothing but
        /// still advance regV.
        /// </summary>
        public void VRAM_IO_Register_Write(byte data)
        {
            if (regV < 0x2000)
            {
                bus.mapper.WriteChr((ushort)(regV), data);
            }
            else if (regV < 0x3000)
            {
                int address = regV & 0xfff;
                int r = Mirroing(address);
                nameTables[r] = data;
            }
            else if ((regV & 0x3f00) == 0x3f00)
            {
                // Entries whose low two bits are 0 are masked to four bits, so 0x3f10 shares the
                // slot of 0x3f00; only the low six bits of the data are kept.
                palette[regV & ((((regV & 3) == 0)) ? 0xF : 0x1F)] = (byte)(data & 0x3F);
            }

            // Bit 12 is published before and after the step, e.g. regV 0x0FFF plus 1 gives 0x1000
            // and ticks the mapper timer.
            a12 = (regV >> 12) & 0x1;
            regV += ppuAddressIncrement;
            a12 = (regV >> 12) & 0x1;
        }

        /// <summary>
        /// Pattern and nametable reads are buffered: the call returns what the previous read
        /// fetched and refills vramIOCache. Palette reads return directly and leave the cache
        /// untouched.
        /// </summary>
        public byte VRAM_IO_Register_Read()
        {
            byte data = vramIOCache;

            if (regV < 0x2000)
            {
                vramIOCache = bus.mapper.ReadChr((ushort)(regV));
            }
            else if (regV < 0x3000)
            {
                int address = regV & 0xfff;
                int r = Mirroing(address);
                vramIOCache = nameTables[r];
            }
            else if ((regV & 0x3f00) == 0x3f00)
            {
                data = palette[regV & ((((regV & 3) == 0)) ? 0xF : 0x1F)];
            }

            a12 = (regV >> 12) & 0x1;
            regV += ppuAddressIncrement;
            a12 = (regV >> 12) & 0x1;

            return data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SpriteRam_Address_Register_Write(byte data)
        {
            spriteRamAddress = data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void SpriteRam_IO_Register_Write(byte data)
        {
            // The byte-typed address wraps from 255 to 0, keeping writes inside the 256-byte
            // spriteRam; reads do not advance it.
            spriteRam[spriteRamAddress++] = data;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public byte SpriteRam_IO_Register_Read()
        {
            return spriteRam[spriteRamAddress];
        }

        /// <summary>
        /// Fetches one tile's low plane at address and its high plane 8 bytes later into the tile's
        /// two longs.
        /// </summary>
        void ReadRawTile(int address,out long low, out long high)
        {
            bus.mapper.ReadChr((ushort)(address), out low);
            bus.mapper.ReadChr((ushort)(address + 8), out high);
        }

       
        /// <summary>
        /// Working state of RenderBackground; DetectSpriteZeroHit also refreshes coarseY and fineY.
        /// </summary>
        int fineY;
        int coarseX, coarseY;
        int nameTableBase;

        int currentTileColumn, tileNumber, tileDataOffset;
        int startColumn, endColumn;

        /// <summary>
        /// Queues one row of background tiles, but only when regV's fine Y is 1, so each 8-line
        /// band is collected once; it is skipped on scanline 0 under vertical mirroring. The row is
        /// walked as coarse X to 31 in the current nametable, then 0 to coarse X in its horizontal
        /// neighbour, giving 33 tiles; e.g. coarse X 5 gives 27 then 6.
        /// </summary>
        public void RenderBackground()
        {
            int index = -1;
            fineY = ((regV & 0x7000) >> 12);

            if (fineY == 1)
            {
                if (bus.cartrige.mirroring != MIRRORING.VERTICAL || currentScanline != 0)
                {
                    coarseY = ((regV & 0x3E0) >> 5);

                    coarseX = (regV & 0x1f);

                    vScrollSide = 0;

                    while (vScrollSide < 2)
                    {
                        nameTableBase = regV & 0xc00;

                        if (vScrollSide == 0)
                        {
                            startColumn = coarseX;
                            index = -1;
                            endColumn = _WIDTH - 1;
                        }
                        else
                        {
                            // Switches to the horizontally adjacent nametable by flipping bit 10
                            // before Mirroing folds it.
                            switch (nameTableBase)
                            {
                                case 0x000: nameTableBase = 0x400; break;
                                case 0x400: nameTableBase = 0x000; break;
                                case 0x800: nameTableBase = 0xC00; break;
                                case 0xC00: nameTableBase = 0x800; break;
                            }

                            startColumn = 0;
                            endColumn = coarseX;
                        }

                        nameTableBase = Mirroing(nameTableBase);

                        for (currentTileColumn = startColumn; currentTileColumn <= endColumn; currentTileColumn++)
                        {

                            index++;

                            // Fetch Name Table
                            tileNumber = nameTables[nameTableBase  | (coarseY << 5) | currentTileColumn];
                            // Fetch Pattern Table
                            tileDataOffset = bgPatternTable | (tileNumber << 4);

                            // Fetch Image Palette
                            TileData tile = new TileData();
                            // Attribute byte for the 4x4-tile block; the shift picks the 2-bit
                            // quadrant, e.g. coarse Y 3 and column 6 give ((2 << 1) | 2) = 6, the
                            // top two bits.
                            tile.palette = nameTables[nameTableBase | 0x3c0 | ((coarseY >> 2) << 3) | (currentTileColumn >> 2)];
                            tile.palette = (byte)((tile.palette >> (((coarseY & 2) << 1) | (currentTileColumn & 2)) & 0x3));

                            // index counts tiles across both sides, so x is index * 8 moved left
                            // by fine X; e.g. regX 3 puts the first tile at -3, and tiles at 256
                            // or beyond are dropped.
                            tile.x = (short)((index << 3) - regX);
                            // The tile's top is the band start: currentScanline minus fine Y.
                            tile.y = (short)(currentScanline - fineY);
                            tile.flipX = false;
                            tile.flipY = false;
                            
                            tile.index = ((currentScanline >> 3) * WIDTH) + index;
                            tile.isBg = true;
                            tile.hidden = false;
                            ReadRawTile(tileDataOffset, out tile.low, out tile.high);

                            if (tile.x < 256)
                                buffer[tileCount++] = tile;
                            
                        }

                        vScrollSide++;
                    }
                }
            }

            spriteRamAddress = 0;
        }

        /// <summary>
        /// Runs on the last line of each 8-line band (line &amp; 7 == 7) while rendering is on. It
        /// queues every sprite whose Y plus 1 falls in that band and below ScanlinesOfVBLANK,
        /// taking sprites in index order, or for mappers 9 and 10 sorted by band and then by X.
        /// </summary>
        void RenderSprite()
        {
            if (((currentScanline & 0b111) == 7) && PPUON)
            {
                int lastYOffset = (currentScanline & segmentMask);
                int i, j;

                for (i = 0; i < SPRITE_COUNT; i++)
                {
                    spriteIndex[i] = i;
                }

                // Pairwise swap sort over spriteIndex, ascending on band (Y + 1 rounded down to 8)
                // and then on the X byte.
                if (bus.cartrige.mapper == 9 || bus.cartrige.mapper == 10)
                {
                    for (i = 0; i < 63; i++)
                        for (j = i + 1; j < SPRITE_COUNT; j++)
                        {
                            var i1 = spriteIndex[i];
                            var i2 = spriteIndex[j];

                            var spi = spriteRam[i1 << 2] + 1;
                            var row1 = spi & segmentMask;
                            var x1 = spriteRam[(i1 << 2) | 3];

                            spi = spriteRam[i2 << 2] + 1;
                            var row2 = spi & segmentMask;
                            var x2 = spriteRam[(i2 << 2) | 3];

                            if ((row1 > row2) || (row1 == row2 && x1 > x2))
                            {
                                spriteIndex[i] = i2;
                                spriteIndex[j] = i1;
                            }
                        }
                }

                int address;
                int y;
                byte r;
                TileData tile = new TileData();

                for (j = 0; j < (SPRITE_COUNT); j++)
                {
                    i = spriteIndex[j];

                    int rIndex = i << 2;

                    y = spriteRam[rIndex] + 1;
                    var start = y & segmentMask;

                    if (start == lastYOffset && y < ScanlinesOfVBLANK)
                    {
                        tile.x = spriteRam[rIndex | 3];
                        tile.y = (byte)y;
                        tile.index = i;
                        // Attribute byte: bit 5 sets hidden (drawn behind opaque background in
                        // GetColor), bits 6 and 7 flip, and bits 0-1 pick one of the four sprite
                        // palettes.
                        tile.hidden = Convert.ToBoolean(((spriteRam[rIndex | 2] & 0x20) >> 5) & 0x1);
                        tile.flipX = Convert.ToBoolean((spriteRam[rIndex | 2] & 0x40) >> 6);
                        tile.flipY = Convert.ToBoolean((spriteRam[rIndex | 2] & 0x80) >> 7);
                        tile.palette = (byte)(spriteRam[rIndex | 2] & 0x3);
                        tile.isBg = false;

                        r = spriteRam[rIndex | 1];

                        // In 8x16 mode bit 0 of the tile number picks the pattern table and the
                        // even number is the top half; flipY swaps the halves. Example r = 0x25:
                        // top at 0x1240 and bottom at 0x1250, or the other way round when flipped.
                        if (spriteSize == 16)
                        {
                            if (!tile.flipY) address = ((r & 1) << 12) | ((r & 0xFE) << 4);
                            else address = ((r & 1) << 12) | ((r | 0x01) << 4);
                        }
                        else address = spPatternTable | (r << 4);

                        ReadRawTile(address,out tile.low, out tile.high);
                        buffer[tileCount++] = tile;

                        if (spriteSize == 16)
                        {
                            y += 8;

                            if (y < ScanlinesOfVBLANK)
                            {
                                if (!tile.flipY) address = ((r & 1) << 12) | ((r | 0x01) << 4);
                                else address = ((r & 1) << 12) | ((r & 0xFE) << 4);

                                tile.x = spriteRam[rIndex | 3];
                                tile.y = (byte)y;
                                // SPRITE_COUNT | i gives the lower half index 64 + i, distinct
                                // from the upper half's i.
                                tile.index = SPRITE_COUNT | i;
                                tile.hidden = Convert.ToBoolean(((spriteRam[rIndex | 2] & 0x20) >> 5) & 0x1);
                                tile.flipX = Convert.ToBoolean((spriteRam[rIndex | 2] & 0x40) >> 6);
                                tile.flipY = Convert.ToBoolean((spriteRam[rIndex | 2] & 0x80) >> 7);
                                tile.palette = (byte)(spriteRam[rIndex | 2] & 0x3);
                                tile.isBg = false;
                                ReadRawTile(address, out tile.low, out tile.high);
                                buffer[tileCount++] = tile;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Reads sprite 0's pattern row for the current line and scans its opaque pixels from xMin
        /// to xMax. The first opaque pixel sets hitTime to bus.cpu.refCycle plus an offset from its
        /// screen X, which Status_Register_Read later compares with the CPU cycle.
        /// </summary>
        void DetectSpriteZeroHit()
        {
            int xMin = spriteRam[0x3];
            int xMax = Mathf.Min(254, spriteRam[0x3] + 7);
            int fineY;

            // With clipping on, the left 8 pixels cannot hit, so the scan starts at 8 or later.
            if (!noBackgroundClipping || !noSpriteClipping) xMin = (Mathf.Max(xMin, 8));
            fineY = currentScanline - spriteRam[0];

            int address, y;
            byte bgLow, bgHigh;
            if (spriteSize == 8)
            {
                // Vertical flip inverts the row within the sprite, e.g. fineY 2 becomes 5 for 8
                // lines or 13 for 16.
                y = ((spriteRam[0x2] & 0x80) == 0x80) ? ~fineY & 0x7 : fineY;
                address = spPatternTable | (spriteRam[1] << 4);
            }
            else
            {
                byte value = spriteRam[1];

                y = ((spriteRam[0x2] & 0x80) == 0x80) ? ~fineY & 0xF : fineY;

                // Rows 0-7 come from the upper tile and 8-15 from the lower; even numbers use
                // table 0x0000, and odd ones use 0x1000 with the number minus 1 as the upper tile.
                if (y < 8)
                {
                    address = ((value & 0x01) == 0) ? 0x0000 | (value << 4) : 0x1000 | ((value - 1) << 4);
                }
                else
                {
                    y -= 8;
                    address = ((value & 0x01) == 0) ? 0x0000 | ((value + 1) << 4) : 0x1000 | (value << 4);
                }
            }
            
            bgLow = bus.mapper.ReadChr((ushort)((address) | y));
            bgHigh = bus.mapper.ReadChr((ushort)((address) | y | 0x8));

            // IncrementY runs here only to refresh the coarseY and fineY fields; regV is restored
            // afterward so that the line's own increment in RunScanline is not applied twice.
            var current = regV;
            IncrementY();
            coarseY = ((regV & 0x3E0) >> 5);
            this.fineY = ((regV & 0x7000) >> 12);

            regV = current;
            for (int k = xMin; k <= xMax; k++)
            {
                // k - spriteRam[3] is the column inside the sprite, 0 to 7.
                if (bgLow.Bit(k - spriteRam[0x3]) || bgHigh.Bit(k - spriteRam[0x3]))
                {
                    hitTime = bus.cpu.refCycle + ((k & ~0x8) + 2);
                    return;
                }
            }
        }

        
        int vScrollSide;

        /// <summary>
        /// Steps regV down one line, then reloads the horizontal bits, so each visible line starts
        /// again at the scrolled left edge.
        /// </summary>
        void IncrementY()
        {
            if ((regV & 0x7000) != 0x7000)
            {            // if fine Y < 7
                regV += 0x1000;                      // increment fine Y
            }
            else
            {
                regV = regV & ~0x7000;               // fine Y = 0
                int y = (regV & 0x3E0) >> 5;         // let y = coarse Y
                if (y == HEIGHT - 2)                         // if y == 29
                {
                    y = 0;                          // coarse Y = 0
                    regV = regV ^ 0x0800;                    // switch vertical nametable
                }
                else if (y == HEIGHT)
                {
                    y = 0;                          // coarse Y = 0, nametable not switched
                }
                else
                {
                    y++;                              // increment coarse Y
                }
                regV = (regV & ~0x03E0) | (y << 5);      // put coarse Y back into v
            }

            // 0x041F copies coarse X and the horizontal nametable bit from regT; 0x7BE0 keeps fine
            // Y, coarse Y and the vertical nametable bit.
            regV = (regV & 0x7BE0) | (regT & 0x041F);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public void P12Clock()
        {
            if (currentScanline == core.ScanlinesPerFrame - 1 || currentScanline <= ScanlinesOfVBLANK)
            {
                if (PPUON)
                {
                    bus.mapper.TickTimer();
                }
            }
        }

        /// <summary>
        /// Runs the line in currentScanline, then advances it; returns true only on the vblank line
        /// when NMI_output is set, telling the caller to raise NMI.
        /// </summary>
        public bool RunScanline()
        {
            var hit = false;

            // Start of frame: re-arms sprite-zero detection and chooses mask for the cartridge's
            // mirroring.
            if (currentScanline == 0)
            {
                hitTime = long.MaxValue;
                mask = masks[(int)bus.cartrige.mirroring];

                if (!noBackgroundClipping || !noSpriteClipping)
                {
                    mask.x = Mathf.Max(8, mask.x);
                }
            }

            if (currentScanline < ScanlinesOfVBLANK)
            {
                if (backgroundVisible && spritesVisible
                && hitTime == long.MaxValue
                && spriteRam[0] <= currentScanline && (spriteRam[0] + spriteSize) > currentScanline)
                {
                    DetectSpriteZeroHit();
                }

                // Sprites are queued before the background and IncrementY comes last, because
                // RenderBackground reads fine Y from this line's regV.
                if (spritesVisible) RenderSprite();
                if (backgroundVisible) RenderBackground();

                if (PPUON) IncrementY();
            }
            else if (currentScanline == ScanlinesOfVBLANK)
            {
                NMI_occurred = true;

                hit = NMI_output;
            }
            else if (currentScanline == FirstScanline)
            {
                // Empties the tile queue; the visible lines after the wrap fill it again.
                tileCount = 0;
            }
            else if (currentScanline == core.ScanlinesPerFrame - 2)
            {
                NMI_occurred = false;
            }
            else if (currentScanline == core.ScanlinesPerFrame - 1)
            {
                // On the last line regV takes the latched scroll when rendering is on, and the
                // line is set to -1 so the increment below yields 0.
                if (PPUON)
                {
                    regV = regT;
                }

                currentScanline = -1;
                spriteRamAddress = 0;
            }

            currentScanline++;

            return hit;
        }

        int lastFrame = -1, lastHit;
        int lastScanline = 65535;

        /// <summary>
        /// Returns a 0xRRGGBB colour from NES_PALETTE for the pixel, or 0 if its line has not been
        /// run yet. The result is cached and returned unchanged, whatever x and y are, while the
        /// frame counter and the 8-line band of currentScanline stay the same.
        /// </summary>
        public int GetColor(int x, int y)
        {
            if (lastFrame == bus.core.FrameCounter && (lastScanline & segmentMask) == (currentScanline & segmentMask))
            {
                return lastHit;
            }

            lastFrame = bus.core.FrameCounter;
            lastScanline = currentScanline;

            lastHit = 0;

            if (currentScanline > y)
            {
                int sprite = -1;
                lastHit = -1;

                // Later background tiles overwrite earlier background hits. Among sprites the
                // first opaque pixel wins, and it is returned at once unless it is hidden.
                for (int i = 0; i < tileCount; i++)
                {
                    TileData tileData = buffer[i];
                    int finalX = tileData.x;

                    if (x >= finalX && y >= tileData.y && x < Mathf.Min((finalX + 8), 239) && y < (tileData.y + 8))
                    {
                        byte pixel = tileData.GetColor(x - finalX, y - tileData.y);
                        if (pixel != 0)
                        {
                            if (!tileData.isBg)
                            {
                                if (sprite == -1)
                                {
                                    // Sprite colours use palette entries 0x10-0x1F, e.g. palette 2
                                    // and pixel 3 give 0x1B.
                                    int colorIndex = 0x10 | ((tileData.palette << 2) | pixel);
                                    sprite = PPU.NES_PALETTE[palette[colorIndex]];
                                    if (!tileData.hidden)
                                    {
                                        return lastHit = sprite;
                                    }
                                }
                            }
                            else
                            {
                                int colorIndex  = (tileData.palette << 2) | pixel;
                                lastHit = PPU.NES_PALETTE[palette[colorIndex]];
                            }

                        }
                    }
                }

                // With no opaque background, a hidden sprite still shows; otherwise the backdrop
                // palette[0] is used.
                if (lastHit == -1)
                {
                    if (sprite != -1)
                    {
                        lastHit = sprite;
                    }
                    else
                    { 
                        lastHit = PPU.NES_PALETTE[palette[0x00]];
                    }
                }
            }

            return lastHit;
        }

        #region ICore

        /// <summary>
        /// The field order here is the stream format; LoadState must read the same fields in the
        /// same order and with the same types.
        /// </summary>
        public void SaveState(BinaryWriter writer)
        {
            writer.Write(cycle);
            writer.Write(regT);
            writer.Write(regV);
            writer.Write(regX);
            writer.Write(regW);
            writer.Write(NMI_output); // NMI at next v-blank
            writer.Write(NMI_occurred); // VBLANK TRIGGERED
            writer.Write(ppuMaster); // EXT pins
            writer.Write(spriteSize);
            writer.Write(bgPatternTable);
            writer.Write(spPatternTable);
            writer.Write(ppuAddressIncrement);
            writer.Write(nameTableAddress);
            writer.Write(monochromeDisplay);
            writer.Write(noBackgroundClipping);
            writer.Write(noSpriteClipping);
            writer.Write(backgroundVisible);
            writer.Write(spritesVisible);
            writer.Write(ppuColor);
            writer.Write(sprite0Hit);
            writer.Write(nameTables);
            writer.Write(spriteRam);
            writer.Write(palette);
            writer.Write(spriteRamAddress);
            writer.Write(currentScanline);
            writer.Write(mask.x);
            writer.Write(mask.y);
        }

        byte[] temp;

        public void LoadState(BinaryReader reader)
        {
            cycle = reader.ReadInt64();
            regT = reader.ReadInt32();
            regV = reader.ReadInt32();
            regX = reader.ReadInt32();
            regW = reader.ReadInt32();
            NMI_output = reader.ReadBoolean(); // NMI at next v-blank
            NMI_occurred = reader.ReadBoolean(); // VBLANK TRIGGERED
            ppuMaster = reader.ReadByte(); // EXT pins
            spriteSize = reader.ReadInt32();
            bgPatternTable = reader.ReadInt32();
            spPatternTable = reader.ReadInt32();
            ppuAddressIncrement = reader.ReadInt32();
            nameTableAddress = reader.ReadInt32();
            monochromeDisplay = reader.ReadBoolean();
            noBackgroundClipping = reader.ReadBoolean();
            noSpriteClipping = reader.ReadBoolean();
            backgroundVisible = reader.ReadBoolean();
            spritesVisible = reader.ReadBoolean();
            ppuColor = reader.ReadInt32();
            sprite0Hit = reader.ReadInt32();

            reader.Read(nameTables, 0, nameTables.Length);
            // A SaveStateFormat of 0 means the stream has a further 4K block after the nametables;
            // it is read into temp and discarded.
            if (core.SaveStateFormat == 0)
            {
                if(temp == null)
                {
                    temp = new byte[DataSize._4K];
                }
                reader.Read(temp, 0, temp.Length);
            }

            reader.Read(spriteRam, 0, spriteRam.Length);
            reader.Read(palette, 0, palette.Length);
            spriteRamAddress = reader.ReadByte();
            currentScanline = reader.ReadInt32();
            mask.x = reader.ReadInt32();
            mask.y = reader.ReadInt32();
        }

        #endregion

        /// <summary>
        /// Indexed by six-bit palette entries (0-63); each value is a 0xRRGGBB colour.
        /// </summary>
        public static readonly int[] NES_PALETTE = new int[] {  
            0x788084,
            0x0000FC,
            0x0000C4,
            0x4028C4,
            0x94008C,
            0xAC0028,
            0xAC1000,
            0x8C1800,
            0x503000,
            0x007800,
            0x006800,
            0x005800,
            0x004058,
            0x000000,
            0x000000,
            0x000000,
        
            0xBCC0C4,
            0x0078FC,
            0x0088FC,
            0x6848FC,
            0xDC00D4,
            0xE40060,
            0xFC3800,
            0xE46018,
            0xAC8000,
            0x00B800,
            0x00A800,
            0x00A848,
            0x008894,
            0x2C2C2C,
            0x000000,
            0x000000,
        
            0xFCF8FC,
            0x38C0FC,
            0x6888FC,
            0x9C78FC,
            0xFC78FC,
            0xFC589C,
            0xFC7858,
            0xFCA048,
            0xFCB800,
            0xBCF818,
            0x58D858,
            0x58F89C,
            0x00E8E4,
            0x606060,
            0x000000,
            0x000000,
        
            0xFCF8FC,
            0xA4E8FC,
            0xBCB8FC,
            0xDCB8FC,
            0xFCB8FC,
            0xF4C0E0,
            0xF4D0B4,
            0xFCE0B4,
            0xFCD884,
            0xDCF878,
            0xB8F878,
            0xB0F0D8,
            0x00F8FC,
            0xC8C0C0,
            0x000000,
            0x000000
        };
    }
}
