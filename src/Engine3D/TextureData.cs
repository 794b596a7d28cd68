using System;
using DalvaRen.Utils;
using ProtoBuf;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Pixels of a shape texture, row 0 at the bottom. Indexed pixels hold a colour number 0..3 of
    /// the shape's palette, Direct pixels a Color2Int value; 0 is empty in both formats.
    /// </summary>
    [ProtoContract]
    public class TextureData
    {
        const int BigSize = 256;
        [ProtoMember(1)]
        public int w;
        [ProtoMember(2)]
        public int h;
        [ProtoMember(3)]
        public ColorFormat format;
        int[] pixels = new int[0];

        // Only the used part of the buffer is stored.
        [ProtoMember(4, IsPacked = true, OverwriteList = true)]
        int[] data
        {
            get
            {
                var d = new int[w * h];
                Array.Copy(pixels, d, d.Length);
                return d;
            }
            set { pixels = value ?? new int[0]; }
        }

        public IntVector2 Rect => new IntVector2(w, h);

        public TextureData()
        { }

        public TextureData(int width, int height, ColorFormat fmt = ColorFormat.Indexed)
        {
            w = width;
            h = height;
            format = fmt;
            pixels = new int[w * h];
        }

        public static TextureData CreateEmpty()
        {
            return new TextureData(0, 0);
        }

        // An empty texture whose buffer holds any shape texture without growing.
        public static TextureData CreateBig()
        {
            return new TextureData { pixels = new int[BigSize * BigSize] };
        }

        public static int Color2Int(Color32 color) => Misc.Color2Int(color);

        public static Color32 Int2Color(int color) => Misc.Int2Color(color);

        public int GetPixel(int x, int y) => pixels[y * w + x];

        public void SetPixel(int x, int y, int v) => pixels[y * w + x] = v;

        public bool IsSolid(int x, int y, int emptyColor = 0)
        {
            int v = pixels[y * w + x];
            return v != 0 && (format == ColorFormat.Direct || v != emptyColor);
        }

        public void CloneFrom(TextureData src)
        {
            w = src.w;
            h = src.h;
            format = src.format;
            if (pixels.Length < w * h) pixels = new int[w * h];
            Array.Copy(src.pixels, pixels, w * h);
        }

        // Pasting keeps the pixel values as they are, so only a texture of the same format fits.
        public bool CanCopyFrom(TextureData src)
        {
            return src != null && src.w > 0 && src.h > 0 && src.format == format;
        }

        // Copies a w x h block from (srcX, srcY) of src to (dstX, dstY); what falls outside either
        // texture is skipped.
        public void SetRect(TextureData src, int dstX, int dstY, int srcX, int srcY, int width, int height)
        {
            for (int j = 0; j < height; j++)
            {
                int sy = srcY + j, dy = dstY + j;
                if (sy < 0 || sy >= src.h || dy < 0 || dy >= h) continue;
                for (int i = 0; i < width; i++)
                {
                    int sx = srcX + i, dx = dstX + i;
                    if (sx < 0 || sx >= src.w || dx < 0 || dx >= w) continue;
                    pixels[dy * w + dx] = src.pixels[sy * src.w + sx];
                }
            }
        }

        // Replaces colour numbers by the colours of palette row palIndex; empty pixels stay 0.
        public void ToDirectFormat(int palIndex)
        {
            if (format == ColorFormat.Direct) return;
            for (int i = 0, n = w * h; i < n; i++)
            {
                int v = pixels[i];
                pixels[i] = v == 0 ? 0 : Color2Int(PaletteManager.FrameColor((v & 3) + palIndex * 4));
            }
            format = ColorFormat.Direct;
        }

        /// <summary>
        /// fixedColors, when given, replaces the palette for Indexed pixels. Empty pixels are
        /// transparent, or opaque grey of level emptyGray when it is not 0.
        /// </summary>
        public Texture2D ToTexture(int palIndex, Color[] fixedColors = null, int emptyGray = 0)
        {
            var tex = new Texture2D(Math.Max(w, 1), Math.Max(h, 1), TextureFormat.RGBA32, false);
            tex.filterMode = FilterMode.Point;
            var empty = emptyGray == 0 ? new Color32(0, 0, 0, 0) : new Color32((byte)emptyGray, (byte)emptyGray, (byte)emptyGray, 255);
            var cols = new Color32[tex.width * tex.height];
            for (int y = 0; y < h; y++)
            {
                for (int x = 0; x < w; x++)
                {
                    int v = pixels[y * w + x];
                    cols[y * tex.width + x] = v == 0 ? empty
                        : format == ColorFormat.Direct ? Int2Color(v)
                        : fixedColors != null ? (Color32)fixedColors[v % fixedColors.Length]
                        : (Color32)PaletteManager.FrameColor((v & 3) + palIndex * 4);
                }
            }
            tex.SetPixels32(cols);
            tex.Apply();
            return tex;
        }
    }
}
