using System.Collections.Generic;
using DalvaRen.Utils;
using ProtoBuf;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// A group of tiles found again frame after frame: the tiles' pattern bits and their pixel
    /// offsets from tile 0 (y down), and the Pattern3Ds that draw every place it is found.
    /// </summary>
    [ProtoContract]
    public class Pattern
    {
        [ProtoMember(1, OverwriteList = true)]
        public List<RawTile2D> raws = new List<RawTile2D>();
        [ProtoMember(2, OverwriteList = true)]
        public List<IntVector2> offsets = new List<IntVector2>();
        [ProtoMember(3)]
        public bool bg;
        [ProtoMember(4, OverwriteList = true)]
        List<Pattern3D> pattern3Ds = new List<Pattern3D>();
        // Set by PatternManager.Add: a temporary pattern, kept apart from the edited ones.
        [ProtoMember(5)]
        public bool temp;

        TextureData defTex;
        int minX, minY, w, h;

        public Pattern()
        { }

        // Takes the shape's tiles in order, and the look of its shape3D.
        public Pattern(Shape s)
        {
            bg = s.bg;
            var t0 = s.tiles[0];
            foreach (var t in s.tiles)
            {
                raws.Add(new RawTile2D(t.raw));
                offsets.Add(new IntVector2(t.x - t0.x, t.y - t0.y));
            }
            var p3D = new Pattern3D();
            p3D.CopyFrom(s.shape3D, false);
            Add(p3D);
        }

        public int Count => pattern3Ds.Count;
        public Pattern3D this[int index] => pattern3Ds[index];
        public bool MeshReady => pattern3Ds.TrueForAll(p => p.MeshReady);

        void Add(Pattern3D p3D)
        {
            p3D.refPattern3D = p3D;
            p3D.pattern = this;
            pattern3Ds.Add(p3D);
        }

        public void Remove(Pattern3D p3D)
        {
            pattern3Ds.Remove(p3D);
            if (pattern3Ds.Count == 0)
                PatternManager.Remove(this);
            else
                PatternManager.Invalidate(this);
        }

        // A second look of the same tiles, drawn as well.
        public void Clone(Pattern3D p3D)
        {
            var c = new Pattern3D();
            c.CopyFrom(p3D, false);
            Add(c);
            PatternManager.Invalidate(this);
        }

        public void AfterDeser()
        {
            defTex = null;
            foreach (var p in pattern3Ds)
            {
                p.refPattern3D = p;
                p.pattern = this;
                p.InvalidateMesh();
            }
            PatternManager.AddLoaded(this);
        }

        public void InvalidateMesh()
        {
            foreach (var p in pattern3Ds) p.InvalidateMesh();
        }

        // Main thread. Returns how many Pattern3Ds became ready.
        public int PrepareMesh()
        {
            int n = 0;
            foreach (var p in pattern3Ds)
            {
                if (p.MeshReady) continue;
                p.BuildMesh();
                n++;
            }
            if (n > 0) Atlas.Ins.Invalidate();
            return n;
        }

        /// <summary>
        /// Whether the pattern lies in the frame with its tile 0 on anchor. hits gets the frame's
        /// tiles in the pattern's order. Tiles that already belong to a shape do not count.
        /// </summary>
        public bool Match(Tile anchor, TileGrid grid, List<Tile> hits)
        {
            hits.Clear();
            if (anchor.shape != null || anchor.isBg != bg || !anchor.raw.Equals(raws[0])) return false;
            hits.Add(anchor);
            for (int i = 1; i < raws.Count; i++)
            {
                var t = grid.Get(anchor.x + offsets[i].x, anchor.y + offsets[i].y, bg);
                if (t == null || t.shape != null || !t.raw.Equals(raws[i]) || hits.Contains(t))
                {
                    hits.Clear();
                    return false;
                }
                hits.Add(t);
            }
            return true;
        }

        public bool SameTiles(Pattern other)
        {
            if (other.bg != bg || other.raws.Count != raws.Count) return false;
            for (int i = 0; i < raws.Count; i++)
                if (!raws[i].Equals(other.raws[i]) || offsets[i] != other.offsets[i]) return false;
            return true;
        }

        void Layout()
        {
            minX = minY = int.MaxValue;
            int maxX = int.MinValue, maxY = int.MinValue;
            foreach (var o in offsets)
            {
                minX = System.Math.Min(minX, o.x);
                minY = System.Math.Min(minY, o.y);
                maxX = System.Math.Max(maxX, o.x);
                maxY = System.Math.Max(maxY, o.y);
            }
            w = maxX + 8 - minX;
            h = maxY + 8 - minY;
        }

        // Bottom-left texel of tile i's 8x8 block in the pattern texture (row 0 at the bottom).
        public IntVector2 TexOrigin(int i)
        {
            if (defTex == null) Layout();
            return new IntVector2(offsets[i].x - minX, h - 8 - (offsets[i].y - minY));
        }

        // The tiles' own pixels as colour numbers; where tiles overlap, the first solid pixel wins.
        public TextureData DefTex
        {
            get
            {
                if (defTex != null) return defTex;
                Layout();
                var tex = new TextureData(w, h);
                for (int i = 0; i < raws.Count; i++)
                {
                    var o = TexOrigin(i);
                    for (int py = 0; py < 8; py++)
                    {
                        for (int px = 0; px < 8; px++)
                        {
                            int c = Tile.GetColor(raws[i], px, py);
                            if (c != 0 && tex.GetPixel(o.x + px, o.y + 7 - py) == 0)
                                tex.SetPixel(o.x + px, o.y + 7 - py, c);
                        }
                    }
                }
                return defTex = tex;
            }
        }
    }
}
