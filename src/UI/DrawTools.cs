/*
 * Pixel tools for a texture editor. Every tool shares one DrawContext, which holds the target
 * texture, the current color and a color picker widget. The caller passes a pixel coordinate to
 * Do. The pen stamps a rectangle, fill recolors the connected region, the picker copies a pixel
 * into the current color and the widget, and replace recolors every pixel with the clicked value.
 * Pixel colors are the ints that TextureData stores.
 */
using System.Collections;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.UI;
using DalvaRen.Utils;

namespace DalvaRen.UI
{
    /// <summary>
    /// Base for all tools. Both tex and color read and write through dc, so tools built on the same
    /// context share one texture and one current color.
    /// </summary>
    public abstract class IDrawTool
    {
        public DrawContext dc;
        public TextureData tex => dc.tex;
        public int color { get => dc.color; set => dc.color = value; }

        public IDrawTool(DrawContext _dc) => dc = _dc;

        public abstract void Do(int x, int y);
    }

    public class PenTool : IDrawTool
    {
        /// <summary>
        /// Brush size in pixels. If either value is 0 or less, Do sets no pixel.
        /// </summary>
        public int sizeX, sizeY;
        public PenTool(DrawContext _ct) : base(_ct) { }

        public override void Do(int x, int y)
        {
            // The rectangle starts at (x, y) and grows toward higher x and y. A 2x3 brush at (5,5)
            // sets x 5–6 and y 5–7, six pixels in all.
            for (int i = x; i < x + sizeX; i++)
            {
                for (int j = y; j < y + sizeY; j++)
                {
                    tex.SetPixel(i, j, dc.color);
                }
            }
        }

    }

    public class FillTool : IDrawTool
    {
        /// <summary>
        /// Only the four edge neighbours are checked, so regions that touch only at a corner are
        /// not filled together.
        /// </summary>
        private static readonly IntVector2[] dirs = new IntVector2[]{
            new IntVector2(0,-1),
            new IntVector2(0,1),
            new IntVector2(-1,0),
            new IntVector2(1,0)
        };
        /// <summary>
        /// Reused across calls and cleared at the start of each fill.
        /// </summary>
        private Queue<IntVector2> queue = new Queue<IntVector2>();

        public FillTool(DrawContext _ct) : base(_ct) { }

        public override void Do(int x, int y)
        {
            int pc = tex.GetPixel(x, y);
            // Without this return, recolored pixels would still equal pc and would be queued again
            // without end.
            if (dc.color == pc) return;
            // Each pixel is recolored before it is queued. After that it no longer matches pc, so
            // no pixel is queued twice.
            tex.SetPixel(x, y, dc.color);
            queue.Clear();
            queue.Enqueue(new IntVector2(x, y));
            while (queue.Count > 0)
            {
                IntVector2 p = queue.Dequeue();
                for (int i = 0; i < dirs.Length; i++)
                {
                    IntVector2 np = p + dirs[i];
                    // The bounds check runs before GetPixel, so neighbours outside the texture are
                    // never read.
                    if (np.x >= 0 && np.x < tex.w && np.y < tex.h && np.y >= 0 && tex.GetPixel(np.x, np.y) == pc)
                    {
                        tex.SetPixel(np.x, np.y, dc.color);
                        queue.Enqueue(np);
                    }
                }
            }
        }
    }

    public class ColorPickerTool : IDrawTool
    {
        public ColorPickerTool(DrawContext _ct) : base(_ct) { }

        public override void Do(int x, int y)
        {
            color = tex.GetPixel(x, y);
            // In the indexed format the stored value goes through GetRealColor before display.
            // Other formats convert it directly with Int2Color.
            dc.picker.Color32 = dc.texFormat == (int) ColorFormat.Indexed ? TexEditorController.GetRealColor(color) : TextureData.Int2Color(color);
        }
    }

    public class ColorReplaceTool : IDrawTool
    {
        public ColorReplaceTool(DrawContext _ct) : base(_ct) { }

        public override void Do(int x, int y)
        {
            // Unlike fill, this changes every matching pixel in the texture, connected or not, and
            // writes dc.newColor rather than the current color.
            int pc = tex.GetPixel(x, y);
            for (int i = 0; i < tex.w; i++)
            {
                for (int j = 0; j < tex.h; j++)
                {
                    if (tex.GetPixel(i, j) == pc)
                    {
                        tex.SetPixel(i, j, dc.newColor);
                    }
                }
            }
        }
    }
}
