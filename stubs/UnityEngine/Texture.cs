// Stand-in for Unity's textures (Texture, Texture2D with a real Color32 pixel buffer, Texture2DArray, RenderTexture, Sprite) and
// ImageConversion (PNG/JPG through StbImageSharp / StbImageWriteSharp). Rows are bottom-up as in Unity; nothing is drawn.
using System;
using System.IO;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, ARGB4444 = 2, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RGB565 = 7, R16 = 9, DXT1 = 10, DXT5 = 12, RGBA4444 = 13, BGRA32 = 14, RHalf = 15, RGHalf = 16, RGBAHalf = 17, RFloat = 18, RGFloat = 19, RGBAFloat = 20, R8 = 63, RG16 = 62 }
    public enum FilterMode { Point, Bilinear, Trilinear }
    public enum RenderTextureFormat { ARGB32 = 0, Depth = 1, ARGBHalf = 2, Default = 7, ARGBFloat = 11, RFloat = 14, R8 = 16 }

    public class Texture : Object
    {
        internal int m_Width, m_Height;
        public virtual int width { get => m_Width; set => m_Width = value; }
        public virtual int height { get => m_Height; set => m_Height = value; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public sealed class Texture2D : Texture
    {
        Color32[] m_Pixels;
        public TextureFormat format { get; private set; }
        /// <summary>
        /// Fixed at true. Apply with makeNoLongerReadable has no effect here, while in Unity it
        /// makes the pixels unreadable from the CPU.
        /// </summary>
        public bool isReadable => true;
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain and linear are ignored, so only one level of pixels exists. The miplevel
        /// overloads below act on it whatever level is passed, where Unity would address that mip
        /// level.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) { Init(width, height, textureFormat); }
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, textureFormat, mipChain) { }
        void Init(int w, int h, TextureFormat f) { m_Width = w; m_Height = h; format = f; m_Pixels = new Color32[Math.Max(0, w * h)]; }
        internal override Object CloneObject() { var t = (Texture2D)base.CloneObject(); t.m_Pixels = (Color32[])m_Pixels.Clone(); return t; }
        static Texture2D Solid(Color32 c) { var t = new Texture2D(4, 4); for (int i = 0; i < 16; i++) t.m_Pixels[i] = c; return t; }
        public static Texture2D blackTexture => Solid(new Color32(0, 0, 0, 255));

        public Color GetPixel(int x, int y) => m_Pixels.Length == 0 ? default(Color) : m_Pixels[Mathf.Clamp(y, 0, m_Height - 1) * m_Width + Mathf.Clamp(x, 0, m_Width - 1)];
        public void SetPixel(int x, int y, Color color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
        public void SetPixel(int x, int y, Color32 color) { if (x >= 0 && y >= 0 && x < m_Width && y < m_Height) m_Pixels[y * m_Width + x] = color; }
        public Color[] GetPixels() { var r = new Color[m_Pixels.Length]; for (int i = 0; i < r.Length; i++) r[i] = m_Pixels[i]; return r; }
        public Color32[] GetPixels32() => (Color32[])m_Pixels.Clone();
        public Color32[] GetPixels32(int miplevel) => GetPixels32();
        public void SetPixels(Color[] colors) { for (int i = 0; i < m_Pixels.Length && i < colors.Length; i++) m_Pixels[i] = colors[i]; }
        public void SetPixels(Color[] colors, int miplevel) => SetPixels(colors);
        public void SetPixels(int x, int y, int w, int h, Color[] colors)
        {
            for (int j = 0; j < h; j++) for (int i = 0; i < w; i++) SetPixel(x + i, y + j, colors[j * w + i]);
        }
        public void SetPixels32(Color32[] colors) { Array.Copy(colors, m_Pixels, Math.Min(colors.Length, m_Pixels.Length)); }
        public void SetPixels32(Color32[] colors, int miplevel) => SetPixels32(colors);
        /// <summary>
        /// Empty, because SetPixel and SetPixels already write the buffer that GetPixels and the
        /// encoders read. Unity needs Apply to upload changes to the GPU.
        /// </summary>
        public void Apply() { }
        public void Apply(bool updateMipmaps) { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable) { }
        public bool Resize(int width, int height) { Init(width, height, format); return true; }
        public bool Resize(int width, int height, TextureFormat f, bool hasMipMap) { Init(width, height, f); return true; }
        /// <summary>Copies from RenderTexture.active (which holds what Graphics.Blit put there; cameras draw nothing).</summary>
        public void ReadPixels(Rect source, int destX, int destY)
        {
            var rt = RenderTexture.active;
            if (rt == null) return;
            for (int y = 0; y < (int)source.height; y++)
                for (int x = 0; x < (int)source.width; x++)
                    SetPixel(destX + x, destY + y, rt.Pixel((int)source.x + x, (int)source.y + y));
        }
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps) => ReadPixels(source, destX, destY);
        internal Color32 Sample(float u, float v) => m_Pixels.Length == 0 ? default : m_Pixels[Mathf.Clamp((int)(v * m_Height), 0, m_Height - 1) * m_Width + Mathf.Clamp((int)(u * m_Width), 0, m_Width - 1)];

        int Bpp => format == TextureFormat.RGB24 ? 3 : format == TextureFormat.Alpha8 || format == TextureFormat.R8 ? 1 : 4;
        /// <summary>Raw bytes in the texture's format (RGB24, RGBA32, ARGB32, BGRA32, Alpha8/R8; other formats as RGBA32).</summary>
        public byte[] GetRawTextureData()
        {
            int bpp = Bpp; var d = new byte[m_Pixels.Length * bpp];
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                var c = m_Pixels[i]; int o = i * bpp;
                if (bpp == 1) d[o] = format == TextureFormat.Alpha8 ? c.a : c.r;
                else if (bpp == 3) { d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; }
                else if (format == TextureFormat.ARGB32) { d[o] = c.a; d[o + 1] = c.r; d[o + 2] = c.g; d[o + 3] = c.b; }
                else if (format == TextureFormat.BGRA32) { d[o] = c.b; d[o + 1] = c.g; d[o + 2] = c.r; d[o + 3] = c.a; }
                else { d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a; }
            }
            return d;
        }
        public void LoadRawTextureData(byte[] data)
        {
            int bpp = Bpp;
            if (data.Length < m_Pixels.Length * bpp) throw new UnityException("LoadRawTextureData: not enough data provided (will result in overread).");
            for (int i = 0; i < m_Pixels.Length; i++)
            {
                int o = i * bpp;
                if (bpp == 1) m_Pixels[i] = format == TextureFormat.Alpha8 ? new Color32(255, 255, 255, data[o]) : new Color32(data[o], 0, 0, 255);
                else if (bpp == 3) m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], 255);
                else if (format == TextureFormat.ARGB32) m_Pixels[i] = new Color32(data[o + 1], data[o + 2], data[o + 3], data[o]);
                else if (format == TextureFormat.BGRA32) m_Pixels[i] = new Color32(data[o + 2], data[o + 1], data[o], data[o + 3]);
                else m_Pixels[i] = new Color32(data[o], data[o + 1], data[o + 2], data[o + 3]);
            }
        }

        public bool LoadImage(byte[] data) => LoadImage(data, false);
        /// <summary>
        /// markNonReadable is ignored, as is every other readability setting in this stub.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable)
        {
            StbImageSharp.ImageResult img;
            try { img = StbImageSharp.ImageResult.FromMemory(data, StbImageSharp.ColorComponents.RedGreenBlueAlpha); }
            catch (Exception) { Init(8, 8, format); for (int i = 0; i < m_Pixels.Length; i++) m_Pixels[i] = new Color32(255, 0, 255, 255); return false; }
            Init(img.Width, img.Height, format == TextureFormat.RGB24 ? TextureFormat.RGB24 : TextureFormat.RGBA32);
            for (int y = 0; y < img.Height; y++)
                for (int x = 0; x < img.Width; x++)
                {
                    int s = ((img.Height - 1 - y) * img.Width + x) * 4;
                    m_Pixels[y * img.Width + x] = new Color32(img.Data[s], img.Data[s + 1], img.Data[s + 2], img.Data[s + 3]);
                }
            return true;
        }
        byte[] TopDownRgba()
        {
            var d = new byte[m_Width * m_Height * 4];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    var c = m_Pixels[y * m_Width + x]; int o = ((m_Height - 1 - y) * m_Width + x) * 4;
                    d[o] = c.r; d[o + 1] = c.g; d[o + 2] = c.b; d[o + 3] = c.a;
                }
            return d;
        }
        public byte[] EncodeToPNG()
        {
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WritePng(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms);
                return ms.ToArray();
            }
        }
        public byte[] EncodeToJPG() => EncodeToJPG(75);
        public byte[] EncodeToJPG(int quality)
        {
            using (var ms = new MemoryStream())
            {
                new StbImageWriteSharp.ImageWriter().WriteJpg(TopDownRgba(), m_Width, m_Height, StbImageWriteSharp.ColorComponents.RedGreenBlueAlpha, ms, quality);
                return ms.ToArray();
            }
        }
    }

    public static class ImageConversion
    {
        public static bool LoadImage(this Texture2D tex, byte[] data) => tex.LoadImage(data, false);
        public static bool LoadImage(this Texture2D tex, byte[] data, bool markNonReadable) => tex.LoadImage(data, markNonReadable);
        public static byte[] EncodeToPNG(this Texture2D tex) => tex.EncodeToPNG();
        public static byte[] EncodeToJPG(this Texture2D tex) => tex.EncodeToJPG();
        public static byte[] EncodeToJPG(this Texture2D tex, int quality) => tex.EncodeToJPG(quality);
    }

    public sealed class Texture2DArray : Texture
    {
        readonly Color32[][] m_Slices;
        public int depth { get; }
        public TextureFormat format { get; }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain)
        {
            m_Slices = new Color32[depth][];
            for (int i = 0; i < depth; i++) m_Slices[i] = new Color32[width * height];
        }
        public Texture2DArray(int width, int height, int depth, TextureFormat textureFormat, bool mipChain, bool linear) : this(width, height, depth, textureFormat, mipChain) { }
        public void SetPixels32(Color32[] colors, int arrayElement) => SetPixels32(colors, arrayElement, 0);
        /// <summary>
        /// A miplevel other than 0 is dropped silently, unlike Unity, which writes that mip level
        /// of the slice.
        /// </summary>
        public void SetPixels32(Color32[] colors, int arrayElement, int miplevel) { if (miplevel == 0) Array.Copy(colors, m_Slices[arrayElement], Math.Min(colors.Length, m_Slices[arrayElement].Length)); }
        public Color32[] GetPixels32(int arrayElement, int miplevel = 0) => (Color32[])m_Slices[arrayElement].Clone();
        public void Apply() { }
        public void Apply(bool updateMipmaps, bool makeNoLongerReadable = false) { }
    }

    public class RenderTexture : Texture
    {
        public static RenderTexture active { get; set; }
        public int depth { get; set; }
        public RenderTextureFormat format { get; set; }
        public bool useDynamicScale { get; set; }
        public int antiAliasing { get; set; } = 1;
        public RenderTexture(int width, int height, int depth) : this(width, height, depth, RenderTextureFormat.Default) { }
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format) { m_Width = width; m_Height = height; this.depth = depth; this.format = format; }
        bool m_Created;
        /// <summary>
        /// Only sets a flag and creates no GPU surface. Pixels exist only after a Blit copies into
        /// this texture.
        /// </summary>
        public bool Create() { m_Created = true; return true; }
        Color32[] m_Pixels;
        internal Color32 Pixel(int x, int y) => m_Pixels == null || x < 0 || y < 0 || x >= m_Width || y >= m_Height ? default : m_Pixels[y * m_Width + x];
        /// <summary>Graphics.Blit: the source scaled (nearest texel) to this texture's size.</summary>
        internal void Blit(Texture source)
        {
            m_Pixels = new Color32[m_Width * m_Height];
            for (int y = 0; y < m_Height; y++)
                for (int x = 0; x < m_Width; x++)
                {
                    float u = (x + 0.5f) / m_Width, v = (y + 0.5f) / m_Height;
                    m_Pixels[y * m_Width + x] = source is Texture2D t ? t.Sample(u, v) : source is RenderTexture r ? r.Pixel((int)(u * r.m_Width), (int)(v * r.m_Height)) : default;
                }
        }
        /// <summary>
        /// Clears the flag but keeps the blitted pixels, unlike Unity, which frees the texture's
        /// GPU memory.
        /// </summary>
        public void Release() { m_Created = false; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public float pixelsPerUnit { get; private set; } = 100f;
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit)
            => new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height), pixelsPerUnit = pixelsPerUnit, name = texture?.name };
    }

    public class UnityException : Exception { public UnityException() { } public UnityException(string message) : base(message) { } }
}
