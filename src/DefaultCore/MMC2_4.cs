/*
 * Banks PRG and CHR for two latch-based mappers, told apart by the cartridge's mapper number.
 * Mapper 9 switches one 8 KB PRG bank and fixes the last three; any other number switches 16 KB
 * and fixes the last two. Writes at $B000–$EFFF only store four CHR bank values. A stored value is
 * applied only when a PPU read hits a trigger address, which maps one of a half's two values into
 * that 4 KB half.
 */
using DalvaRen.Utils;
using System.IO;
#nullable enable
namespace DalvaRen.DefaultCore
{
  internal sealed class MMC2_4 : Mapper
  {
    private int prg_bank_mask_8k;
    private int chr_bank_mask_4k;
    private byte prgReg;
    private int[] chrBanks = new int[4];
    public MMC2_4(Core core) : base(core)
    {
      // Masks for 8 KB and 4 KB bank numbers: a count of 8 gives a mask of 15.
      prg_bank_mask_8k = cartrige.prg_rom_pages * 2 - 1;
      chr_bank_mask_4k = cartrige.chr_pages * 2 - 1;
    }
    public override void Reset()
    {
      prgReg = 0;
      SyncPRG();
      Switch8kChr(0);
    }
    private void SyncPRG()
    {
      if (cartrige.mapper == 9)
      {
        Switch8kPrg(prgReg, 0);
        // The fixed banks 253–255 wrap through the mask to the last three 8 KB banks; with mask 15
        // they become 13, 14 and 15.
        Switch8kPrg(253 & prg_bank_mask_8k, 1);
        Switch8kPrg(254 & prg_bank_mask_8k, 2);
        Switch8kPrg(255 & prg_bank_mask_8k, 3);
      }
      else
      {
        // The 16 KB register is split into two 8 KB halves: prgReg 3 with mask 15 maps banks 6 and
        // 7.
        Switch8kPrg(prgReg * 2 & prg_bank_mask_8k, 0);
        Switch8kPrg((prgReg * 2) + 1 & prg_bank_mask_8k, 1);
        Switch8kPrg(254 & prg_bank_mask_8k, 2);
        Switch8kPrg(255 & prg_bank_mask_8k, 3);
      }
    }
    public override void WritePrg(ushort addr, byte value)
    {
      // CPU writes below $8000 never reach the registers.
      if (addr < 0x8000) return;
      switch (addr & 0xF000)
      {
        case 0xA000:
          prgReg = value;
          SyncPRG();
          break;
        case 0xB000:
          chrBanks[0] = value & chr_bank_mask_4k;
          break;
        case 0xC000:
          chrBanks[1] = value & chr_bank_mask_4k;
          break;
        case 0xD000:
          chrBanks[2] = value & chr_bank_mask_4k;
          break;
        case 0xE000:
          chrBanks[3] = value & chr_bank_mask_4k;
          break;
        case 0xF000:
          // Bit 0 set selects horizontal mirroring; clear selects vertical.
          cartrige.mirroring = NumberExtensions.Bit(value, 0) ? MIRRORING.HORIZONTAL : MIRRORING.VERTICAL;
          break;
      }
    }

    public override void ReadChr(ushort address, out long data)
    {
      // The byte is fetched before any rebanking, so the trigger fetch itself still comes from the
      // old bank.
      base.ReadChr(address, out data);
      // Area 0 is PPU $0000–$0FFF and its triggers pick chrBanks 0 or 1; area 1 uses 2 or 3.
      int area = address >> 12;
      // The lower half reacts only to the exact addresses 0xFD8 and 0xFE8, while the upper half
      // reacts to eight-byte ranges.
      if (address == 0xFD8)
        Switch4kChr(chrBanks[area * 2], area);
      else if (address == 0xFE8)
        Switch4kChr(chrBanks[area * 2 + 1], area);

      if (address >= 0x1fd8 && address <= 0x1fdf)
        Switch4kChr(chrBanks[area * 2], area);
      else if (address >= 0x1fe8 && address <= 0x1fef)
        Switch4kChr(chrBanks[area * 2 + 1], area);
    }
    public override void SaveState(BinaryWriter writer)
    {
      base.SaveState(writer);
      // The PRG register is written as a byte and the four CHR values as 32-bit ints, after the
      // base layout.
      writer.Write(prgReg);
      for (int i = 0; i < chrBanks.Length; i++)
        writer.Write(chrBanks[i]);
    }
    public override void LoadState(BinaryReader reader)
    {
      base.LoadState(reader);
      prgReg = reader.ReadByte();
      for (int i = 0; i < chrBanks.Length; i++)
        chrBanks[i] = reader.ReadInt32();
      // CHR pointers come back through the base state; PRG is rebuilt from prgReg.
      SyncPRG();
    }
  }
}
