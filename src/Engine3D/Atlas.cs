using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Packs shape textures into the square slices of one texture array, shelf by shelf. Indexed
    /// texels keep their colour number in red (the shader looks the colour up); Direct texels
    /// keep their colour. Pixels are kept on the CPU and reach the array on Invalidate.
    /// </summary>
    public class Atlas
    {
        public class Slot
        {
            public int slice;
            // Position and size in the slice, as fractions of SliceSize.
            public Vector2 offset;
            public Vector2 texSize;
            public TextureData tex;
            internal int x, y, w, h;
        }

        static Atlas ins;
        public static Atlas Ins
        {
            get
            {
                if (ins == null)
                {
                    ins = new Atlas(1024, 4);
                    ins.Init(true);
                }
                return ins;
            }
        }

        public int SliceSize { get; }
        public int SliceCount { get; }
        public Texture2DArray atlas;
        // Slices are kept on the CPU side, so one can always be handed out as a texture of its own.
        public bool CopyDiffSupport => true;

        Color32[][] pixels;
        bool[] dirty;
        int[] shelfY, shelfH, cursorX;
        readonly Dictionary<TextureData, Slot> slots = new Dictionary<TextureData, Slot>();

        public Atlas(int sliceSize, int sliceCount)
        {
            SliceSize = sliceSize;
            SliceCount = sliceCount;
        }

        // pointFilter samples texels unblended, which keeps pixel art sharp.
        public void Init(bool pointFilter)
        {
            atlas = new Texture2DArray(SliceSize, SliceSize, SliceCount, TextureFormat.RGBA32, false);
            atlas.filterMode = pointFilter ? FilterMode.Point : FilterMode.Bilinear;
            pixels = new Color32[SliceCount][];
            dirty = new bool[SliceCount];
            Reset();
        }

        // Forgets every slot; the slices are cleared when they are used again.
        public void Reset()
        {
            slots.Clear();
            shelfY = new int[SliceCount];
            shelfH = new int[SliceCount];
            cursorX = new int[SliceCount];
            for (int i = 0; i < SliceCount; i++)
            {
                if (pixels[i] != null) System.Array.Clear(pixels[i], 0, pixels[i].Length);
                dirty[i] = pixels[i] != null;
            }
        }

        /// <summary>
        /// Gives tex a place and copies its pixels there. A texture registered before keeps its
        /// slot while its size is unchanged. When every slice is full, the atlas starts over.
        /// </summary>
        public Slot Register(TextureData tex)
        {
            if (!slots.TryGetValue(tex, out var slot) || slot.w != tex.w || slot.h != tex.h)
            {
                slot = Allocate(tex.w, tex.h);
                if (slot == null)
                {
                    Reset();
                    slot = Allocate(tex.w, tex.h);
                    // The other textures lost their places: the runtime atlas has them all made again.
                    if (this == ins) PatternManager.ChangeRenderMode();
                }
                slot.tex = tex;
                slots[tex] = slot;
            }
            Write(slot);
            return slot;
        }

        Slot Allocate(int w, int h)
        {
            if (w > SliceSize || h > SliceSize) throw new System.ArgumentException("Texture larger than an atlas slice");
            for (int s = 0; s < SliceCount; s++)
            {
                if (cursorX[s] + w > SliceSize || h > shelfH[s] && cursorX[s] > 0)
                {
                    // Opens a new shelf above the current one.
                    shelfY[s] += shelfH[s];
                    shelfH[s] = 0;
                    cursorX[s] = 0;
                }
                if (shelfY[s] + h > SliceSize) continue;
                var slot = new Slot { slice = s, x = cursorX[s], y = shelfY[s], w = w, h = h };
                slot.offset = new Vector2((float)slot.x / SliceSize, (float)slot.y / SliceSize);
                slot.texSize = new Vector2((float)w / SliceSize, (float)h / SliceSize);
                cursorX[s] += w;
                if (h > shelfH[s]) shelfH[s] = h;
                return slot;
            }
            return null;
        }

        void Write(Slot slot)
        {
            var buf = pixels[slot.slice] ?? (pixels[slot.slice] = new Color32[SliceSize * SliceSize]);
            var tex = slot.tex;
            for (int y = 0; y < slot.h; y++)
            {
                for (int x = 0; x < slot.w; x++)
                {
                    int v = tex.GetPixel(x, y);
                    buf[(slot.y + y) * SliceSize + slot.x + x] = v == 0 ? new Color32(0, 0, 0, 0)
                        : tex.format == ColorFormat.Direct ? TextureData.Int2Color(v)
                        : new Color32((byte)v, 0, 0, 255);
                }
            }
            dirty[slot.slice] = true;
        }

        // Sends the changed slices to the texture array.
        public void Invalidate()
        {
            bool changed = false;
            for (int s = 0; s < SliceCount; s++)
            {
                if (!dirty[s] || pixels[s] == null) continue;
                atlas.SetPixels32(pixels[s], s);
                dirty[s] = false;
                changed = true;
            }
            if (changed) atlas.Apply();
        }

        public Color[] GetRawSlice(int slice)
        {
            var src = pixels[slice];
            var raw = new Color[SliceSize * SliceSize];
            if (src != null)
                for (int i = 0; i < raw.Length; i++) raw[i] = src[i];
            return raw;
        }

        public Texture2D GetSlice(int slice)
        {
            var tex = new Texture2D(SliceSize, SliceSize, TextureFormat.RGBA32, false);
            tex.SetPixels(GetRawSlice(slice));
            tex.Apply();
            return tex;
        }
    }
}
