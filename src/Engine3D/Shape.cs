using System.Collections.Generic;
using DalvaRen.Utils;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Tiles of one frame that one pattern covers, and the Pattern3D copies that draw them (one
    /// per look of the pattern). Pooled: Get, Init, AddTile, Bind, Release.
    /// </summary>
    public class Shape
    {
        public List<Tile> tiles = new List<Tile>();
        public TileGrid tileGrid;
        public bool bg;
        // Palette row of the shape: background rows 0..3, sprite rows 4..7.
        public int palIndex;
        public Frame Owner { get; set; }

        readonly List<Pattern3D> shapes3D = new List<Pattern3D>();
        readonly Pattern3D template = new Pattern3D();
        // Where each tile was before AddTile: a shape made from a frame's tiles gives them back.
        readonly List<Shape> prevShape = new List<Shape>();
        readonly List<int> prevIndex = new List<int>();

        public bool Bg => bg;
        public int Count => shapes3D.Count;
        public Pattern3D this[int index] => shapes3D[index];
        // Before Bind, a blank look the editor fills for a new pattern.
        public Pattern3D shape3D => shapes3D.Count > 0 ? shapes3D[0] : template;

        public static Shape Get()
        {
            return ConcurrentPool<Shape>.Get();
        }

        public void Init(TileGrid tileGrid, bool bg)
        {
            ReleaseInstances();
            tiles.Clear();
            prevShape.Clear();
            prevIndex.Clear();
            template.ResetDefaults();
            this.tileGrid = tileGrid;
            this.bg = bg;
            palIndex = 0;
            Owner = null;
        }

        // Tiles go in the pattern's order: tile i is the pattern's tile i.
        public void AddTile(Tile tile)
        {
            if (tiles.Count == 0) palIndex = tile.palette + (bg ? 0 : 4);
            prevShape.Add(tile.shape);
            prevIndex.Add(tile.index);
            tile.index = tiles.Count;
            tile.shape = this;
            tiles.Add(tile);
        }

        public void Bind(Pattern pattern)
        {
            ReleaseInstances();
            for (int i = 0; i < pattern.Count; i++)
            {
                var p3D = ConcurrentPool<Pattern3D>.Get();
                p3D.Place(this, pattern[i]);
                shapes3D.Add(p3D);
            }
        }

        /// <summary>
        /// Makes a pattern of these tiles with the look of shape3D. permanent keeps it in the
        /// profile, otherwise it is a temporary one. Unless keepOld, patterns of the very same
        /// tiles are dropped.
        /// </summary>
        public void CreateAndBindNewPattern(bool permanent, bool keepOld)
        {
            var pattern = new Pattern(this);
            if (!keepOld)
            {
                foreach (var old in PatternManager.patterns.FindAll(p => p.SameTiles(pattern)))
                    PatternManager.Remove(old);
                foreach (var old in PatternManager.tempPatterns.FindAll(p => p.SameTiles(pattern)))
                    PatternManager.Remove(old);
            }
            PatternManager.Add(pattern, !permanent);
            Bind(pattern);
        }

        void ReleaseInstances()
        {
            foreach (var p3D in shapes3D)
            {
                p3D.shape = null;
                ConcurrentPool<Pattern3D>.Release(p3D);
            }
            shapes3D.Clear();
        }

        public void Release()
        {
            ReleaseInstances();
            for (int i = 0; i < tiles.Count; i++)
            {
                if (tiles[i].shape != this) continue;
                tiles[i].shape = prevShape[i];
                tiles[i].index = prevIndex[i];
            }
            tiles.Clear();
            prevShape.Clear();
            prevIndex.Clear();
            tileGrid = null;
            Owner = null;
            ConcurrentPool<Shape>.Release(this);
        }
    }
}
