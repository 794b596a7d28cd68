using System;
using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Follows one shape from frame to frame: the nearest shape made from one of the tracked
    /// patterns. When none is near, a follower (the camera's) takes the nearest shape of the same
    /// kind and tracks its pattern too; the editor's tracker instead turns the tiles found where
    /// the shape was into a new pattern and reports it.
    /// </summary>
    public class Tracker
    {
        const float MaxJump = 24f;
        readonly bool follower;
        readonly HashSet<Pattern> tracked = new HashSet<Pattern>();
        readonly List<Tile> found = new List<Tile>();
        Rect last;
        bool bg;

        public bool Running { get; private set; }
        public event Action<Pattern> onNewPatternTracked = delegate { };

        public Tracker(bool follower)
        {
            this.follower = follower;
        }

        public void Start(Shape shape)
        {
            tracked.Clear();
            if (shape.shape3D != null && shape.shape3D.pattern != null) tracked.Add(shape.shape3D.pattern);
            last = Area(shape.tiles);
            bg = shape.bg;
            Running = true;
        }

        public void Stop()
        {
            Running = false;
            tracked.Clear();
        }

        public Shape Track(Frame frame)
        {
            if (!Running || frame == null) return null;
            Shape best = null, near = null;
            float bestDist = MaxJump, nearDist = MaxJump;
            foreach (var shape in frame.shapes)
            {
                if (shape.bg != bg || shape.tiles.Count == 0) continue;
                float d = Vector2.Distance(Area(shape.tiles).center, last.center);
                var pattern = shape.shape3D == null ? null : shape.shape3D.pattern;
                if (pattern != null && tracked.Contains(pattern))
                {
                    if (d < bestDist) { best = shape; bestDist = d; }
                }
                else if (d < nearDist) { near = shape; nearDist = d; }
            }
            if (best == null && near != null)
            {
                if (follower)
                {
                    best = near;
                    tracked.Add(near.shape3D.pattern);
                }
                else NewPattern(frame);
            }
            if (best != null) last = Area(best.tiles);
            return best;
        }

        // The tiles now where the tracked shape was become one shape with a new pattern.
        void NewPattern(Frame frame)
        {
            found.Clear();
            var zone = new Rect(last.x - 4, last.y - 4, last.width + 8, last.height + 8);
            foreach (var shape in frame.shapes)
            {
                if (shape.bg != bg) continue;
                foreach (var t in shape.tiles)
                    if (Frame.Overlap(zone, new Rect(t.x, t.y, 8, 8)) && !found.Contains(t)) found.Add(t);
            }
            if (found.Count == 0) return;
            var newShape = Shape.Get();
            newShape.Init(frame.tileGrid, bg);
            foreach (var t in found) newShape.AddTile(t);
            newShape.CreateAndBindNewPattern(true, false);
            var pattern = newShape.shape3D.pattern;
            newShape.Release();
            last = Area(found);
            tracked.Add(pattern);
            onNewPatternTracked(pattern);
        }

        static Rect Area(List<Tile> tiles)
        {
            if (tiles.Count == 0) return new Rect();
            float x0 = float.MaxValue, y0 = float.MaxValue, x1 = float.MinValue, y1 = float.MinValue;
            foreach (var t in tiles)
            {
                x0 = Mathf.Min(x0, t.x);
                y0 = Mathf.Min(y0, t.y);
                x1 = Mathf.Max(x1, t.x + 8);
                y1 = Mathf.Max(y1, t.y + 8);
            }
            return new Rect(x0, y0, x1 - x0, y1 - y0);
        }
    }
}
