using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Turns a frame's 32 palette bytes (NES colour numbers) into colours and into the palette
    /// texture the shaders sample: 4 colours a row, PaletteIndex.TableCount rows.
    /// </summary>
    public static class PaletteManager
    {
        static readonly int[] master =
        {
            0x7C7C7C, 0x0000FC, 0x0000BC, 0x4428BC, 0x940084, 0xA80020, 0xA81000, 0x881400,
            0x503000, 0x007800, 0x006800, 0x005800, 0x004058, 0x000000, 0x000000, 0x000000,
            0xBCBCBC, 0x0078F8, 0x0058F8, 0x6844FC, 0xD800CC, 0xE40058, 0xF83800, 0xE45C10,
            0xAC7C00, 0x00B800, 0x00A800, 0x00A844, 0x008888, 0x000000, 0x000000, 0x000000,
            0xF8F8F8, 0x3CBCFC, 0x6888FC, 0x9878F8, 0xF878F8, 0xF85898, 0xF87858, 0xFCA044,
            0xF8B800, 0xB8F818, 0x58D854, 0x58F898, 0x00E8D8, 0x787878, 0x000000, 0x000000,
            0xFCFCFC, 0xA4E4FC, 0xB8B8F8, 0xD8B8F8, 0xF8B8F8, 0xF8A4C0, 0xF0D0B0, 0xFCE0A8,
            0xF8D878, 0xD8F878, 0xB8F8B8, 0xB8F8D8, 0x00FCFC, 0xF8D8F8, 0x000000, 0x000000,
        };
        static readonly byte[] current = new byte[PaletteIndex.TableCount * 4];
        static Texture2D palTex;

        public static Color32 ToColor(this byte[] palette, int index)
        {
            int c = master[palette[index % palette.Length] & 0x3f];
            return new Color32((byte)(c >> 16), (byte)(c >> 8), (byte)c, 255);
        }

        // Colour of entry index of the palette last passed to GetTexture.
        public static Color FrameColor(int index)
        {
            return current.ToColor(index);
        }

        public static Color bgColor => SettingManager.Ins == null || SettingManager.Ins.BgColor ? FrameColor(0) : SettingManager.Ins.CustomBgColor;

        public static Texture GetTexture(byte[] palette)
        {
            if (palTex == null)
            {
                palTex = new Texture2D(4, PaletteIndex.TableCount, TextureFormat.RGBA32, false);
                palTex.filterMode = FilterMode.Point;
            }
            if (palette != null)
                System.Array.Copy(palette, current, System.Math.Min(palette.Length, current.Length));
            for (int i = 0; i < current.Length; i++)
                // Entry 0 of every row shows through as the backdrop colour, as on the console.
                palTex.SetPixel(i & 3, i >> 2, current.ToColor((i & 3) == 0 ? 0 : i));
            palTex.Apply();
            return palTex;
        }
    }
}
