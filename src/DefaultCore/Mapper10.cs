/*
 * Switches each 4 KB half of CHR space between two stored banks by watching PPU reads. A fetch at
 * a trigger address flips that half's latch and maps the bank the latch now selects. Writes at
 * $A000–$FFFF set the 16 KB PRG bank at $8000 (the last 16 KB stays fixed at $C000), the four
 * latch bank values and mirroring.
 */
using System.IO;
namespace DalvaRen.DefaultCore
{
  internal sealed class Mapper10 : Mapper
  {
    public byte latch0;
    public byte latch1;
    private byte prgReg;
    /// <summary>
    /// Index 0 is used when the latch is 0, after an $xFD8 fetch; index 1 is used after an $xFE8
    /// fetch.
    /// </summary>
    public int[] latch1Data = new int[2];
    public int[] latch0Data = new int[2];
    public Mapper10(Core core) : base(core) { }

    private void SyncPRG()
    {
      Switch16kPrg(prgReg,0);
      Switch16kPrg(cartrige.prg_rom_pages - 1,1);
    }
    public override void Reset()
    {
      base.Reset();
      prgReg = 0;
      // Both latches start at 1, so the banks written at $C000 and $E000 are the first ones shown.
      latch0 = 1;
      latch1 = 1;
      SyncPRG();
      Switch8kChr(0);
    }
    public override void ReadChr(ushort address, out long data)
    {
      // The byte is fetched before rebanking, so the trigger fetch still comes from the old bank
      // and only later fetches see the new one.
      base.ReadChr(address, out data);
      if (address >= 0x0fd8 && address <= 0x0fdf)
      {
        latch0 = 0;
        Switch4kChr(latch0Data[latch0], 0);
      }
      else if (address >= 0x0fe8 && address <= 0x0fef)
      {
        latch0 = 1;
        Switch4kChr(latch0Data[latch0], 0);
      }
      if (address >= 0x1fd8 && address <= 0x1fdf)
      {
        latch1 = 0;
        Switch4kChr(latch1Data[latch1], 1);
      }
      else if (address >= 0x1fe8 && address <= 0x1fef)
      {
        latch1 = 1;
        Switch4kChr(latch1Data[latch1], 1);
      }
    }
    public override void WritePrg(ushort address, byte data)
    {
      int area = address >> 12;
      if (area == 0xA)/* 0Ah 12 bit: Value of $A000..$AFFF */
      {
        prgReg = data;
        SyncPRG();
      }
      else if (area == 0xB)/* 0Bh 12 bit: Value of $B000..$BFFF 5 bit: Value of PPU $0FD8*/
      {
        latch0Data[0] = data & 0x1f;
        // Re-applying at once keeps the half current when its latch already selects the value just
        // written.
        Switch4kChr(latch0Data[latch0], 0);
      }
      else if (area == 0xC)/* 0Ch 12 bit: Value of $C000..$CFFF 5 bit: Value of PPU $0FE8*/
      {
        latch0Data[1] = data & 0x1f;
        Switch4kChr(latch0Data[latch0], 0);
      }
      else if (area == 0xD)/* 0Dh 12 bit: Value of $D000..$DFFF 5 bit: Value of PPU $1FD8..$1FDF *//* 0Eh 12 bit: Value of $E000..$EFFF 5 bit: Value of PPU $1FE8..$1FEF */
      {
        latch1Data[0] = data & 0x1f;
        Switch4kChr(latch1Data[latch1], 1);
      }
      else if (area == 0xE)
      {
        latch1Data[1] = data & 0x1f;
        Switch4kChr(latch1Data[latch1], 1);
      }
      else if (area == 0xF)
      {
        // Bit 0 set selects horizontal mirroring; clear selects vertical.
        if ((data & 0x01) == 0x01)
          cartrige.mirroring = MIRRORING.HORIZONTAL;
        else
          cartrige.mirroring = MIRRORING.VERTICAL;
      }
    }
    public override void SaveState(BinaryWriter writer)
    {
      base.SaveState(writer);
      // Layout: the PRG register and both latches as bytes, then the four bank values as 32-bit
      // ints.
      writer.Write(prgReg);
      writer.Write(latch0);
      writer.Write(latch1);
      writer.Write(latch0Data[0]);
      writer.Write(latch0Data[1]);
      writer.Write(latch1Data[0]);
      writer.Write(latch1Data[1]);
    }
    public override void LoadState(BinaryReader reader)
    {
      base.LoadState(reader);
      prgReg = reader.ReadByte();
      latch0 = reader.ReadByte();
      latch1 = reader.ReadByte();
      latch0Data[0] = reader.ReadInt32();
      latch0Data[1] = reader.ReadInt32();
      latch1Data[0] = reader.ReadInt32();
      latch1Data[1] = reader.ReadInt32();
      // Only PRG is resynced; the CHR pointers are restored by the base state.
      SyncPRG();
    }
  }
}
