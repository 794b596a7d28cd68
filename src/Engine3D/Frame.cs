using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// One emulated frame as 3D shapes: built on the emulation thread from the core's tiles, then
    /// read on the main thread. Frames are pooled by FrameManager, which never hands out a frame
    /// that is being shown, pinned or built.
    /// </summary>
    public class Frame
    {
        public int frameCounter;
        public float time;
        public byte[] colorPalette = new byte[32];
        public int shape3DCount, tile3DCount;
        public List<Pattern3D> shapes3D = new List<Pattern3D>();
        public List<Shape> shapes = new List<Shape>();
        public TileGrid tileGrid = new TileGrid();
        public int maskX, maskY;
        readonly List<Tile> tiles = new List<Tile>();
        Rect area = new Rect(0, 0, 256, 240);

        /// <summary>
        /// Whether the rect (NES pixels) lies in the part of the screen this frame shows: the
        /// screen less the scroll seam the core masks.
        /// </summary>
        public bool PinnedArea(Rect rect)
        {
            return Overlap(area, rect);
        }

        internal static bool Overlap(Rect a, Rect b)
        {
            return a.xMax > b.xMin && a.xMin < b.xMax && a.yMax > b.yMin && a.yMin < b.yMax;
        }

        internal void Build(TileData[] data, int count, byte[] palette, int mx, int my, int counter)
        {
            Clear();
            frameCounter = counter;
            time = counter / SettingManager.Ins.TVData.Fps;
            maskX = mx;
            maskY = my;
            area = new Rect(mx, my, 256 - 2 * mx, 240 - 2 * my);
            if (palette != null)
            {
                if (colorPalette.Length != palette.Length) colorPalette = new byte[palette.Length];
                System.Array.Copy(palette, colorPalette, palette.Length);
            }
            int n = 0;
            for (int i = 0; i < count && data != null && i < data.Length; i++)
            {
                if (data[i].IsEmpty()) continue;
                if (n == tiles.Count) tiles.Add(new Tile());
                var tile = tiles[n++];
                tile.Init(ref data[i], i);
                tileGrid.Add(tile);
            }
            PatternManager.Match(this, tiles, n);
            shape3DCount = shapes3D.Count;
        }

        internal void Clear()
        {
            foreach (var shape in shapes) shape.Release();
            shapes.Clear();
            shapes3D.Clear();
            tileGrid.Clear();
            shape3DCount = tile3DCount = 0;
        }
    }
}
