using System;
using System.Collections.Generic;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Holds the patterns of the loaded profile: patterns made in the editor and the temporary
    /// one-tile patterns made for tiles that nothing matched. Frames are matched against them on
    /// the emulation thread; their meshes are built on the main thread by Process.
    /// </summary>
    public static class PatternManager
    {
        public static List<Pattern> patterns = new List<Pattern>();
        public static List<Pattern> tempPatterns = new List<Pattern>();
        public static int readyPattern3DCount;
        public static int totalPattern3DCount;

        static readonly object sync = new object();
        static readonly Queue<Pattern> pending = new Queue<Pattern>();
        static readonly HashSet<Pattern> queued = new HashSet<Pattern>();
        // Queued patterns whose meshes must be dropped first (edited, or RenderMode changed).
        static readonly HashSet<Pattern> dirty = new HashSet<Pattern>();
        // Patterns of several tiles by the raw data of their first tile, the largest first.
        static readonly Dictionary<RawTile2D, List<Pattern>> multi = new Dictionary<RawTile2D, List<Pattern>>();
        // One-tile patterns by raw data, [0] sprites and [1] background; editor patterns win over temporary ones.
        static readonly Dictionary<RawTile2D, Pattern>[] single = { new Dictionary<RawTile2D, Pattern>(), new Dictionary<RawTile2D, Pattern>() };
        static readonly Dictionary<RawTile2D, Pattern>[] singleTemp = { new Dictionary<RawTile2D, Pattern>(), new Dictionary<RawTile2D, Pattern>() };
        static readonly List<Tile> hits = new List<Tile>();

        /// <summary>
        /// 1 when no mesh work is queued; Engine.WaitLoading waits for it.
        /// </summary>
        public static float Progress
        {
            get
            {
                lock (sync)
                {
                    if (pending.Count == 0) return 1f;
                    return totalPattern3DCount > 0 ? Math.Min(0.99f, (float)readyPattern3DCount / totalPattern3DCount) : 0f;
                }
            }
        }

        public static void Reset()
        {
            lock (sync)
            {
                patterns.Clear();
                tempPatterns.Clear();
                pending.Clear();
                queued.Clear();
                dirty.Clear();
                multi.Clear();
                for (int i = 0; i < 2; i++)
                {
                    single[i].Clear();
                    singleTemp[i].Clear();
                }
                readyPattern3DCount = totalPattern3DCount = 0;
            }
        }

        public static void Add(Pattern p, bool temp)
        {
            lock (sync)
            {
                p.temp = temp;
                (temp ? tempPatterns : patterns).Add(p);
                Index(p, temp);
                totalPattern3DCount = patterns.Count + tempPatterns.Count;
                Enqueue(p);
            }
        }

        public static void Remove(Pattern p)
        {
            lock (sync)
            {
                bool temp = tempPatterns.Remove(p);
                if (!temp && !patterns.Remove(p)) return;
                if (p.raws.Count == 1)
                {
                    var dict = (temp ? singleTemp : single)[p.bg ? 1 : 0];
                    Pattern old;
                    if (dict.TryGetValue(p.raws[0], out old) && old == p)
                    {
                        dict.Remove(p.raws[0]);
                        var next = (temp ? tempPatterns : patterns).Find(q => q.raws.Count == 1 && q.bg == p.bg && q.raws[0].Equals(p.raws[0]));
                        if (next != null) dict[p.raws[0]] = next;
                    }
                }
                else if (p.raws.Count > 1)
                {
                    List<Pattern> list;
                    if (multi.TryGetValue(p.raws[0], out list)) list.Remove(p);
                }
                totalPattern3DCount = patterns.Count + tempPatterns.Count;
                if (p.MeshReady && !queued.Contains(p)) readyPattern3DCount--;
            }
        }

        /// <summary>
        /// Queues the pattern's meshes to be built again (after an edit).
        /// </summary>
        public static void Invalidate(Pattern p)
        {
            lock (sync)
            {
                if (p.MeshReady && !queued.Contains(p)) readyPattern3DCount--;
                dirty.Add(p);
                Enqueue(p);
            }
        }

        /// <summary>
        /// Rebuilds every mesh after a RenderMode change; Progress drops below 1 until Process is done.
        /// </summary>
        public static void ChangeRenderMode()
        {
            lock (sync)
            {
                readyPattern3DCount = 0;
                foreach (var p in patterns) { dirty.Add(p); Enqueue(p); }
                foreach (var p in tempPatterns) { dirty.Add(p); Enqueue(p); }
            }
        }

        static void Enqueue(Pattern p)
        {
            if (queued.Add(p)) pending.Enqueue(p);
        }

        static void Index(Pattern p, bool temp)
        {
            if (p.raws.Count == 1)
            {
                var dict = (temp ? singleTemp : single)[p.bg ? 1 : 0];
                if (!dict.ContainsKey(p.raws[0])) dict[p.raws[0]] = p;
            }
            else if (p.raws.Count > 1)
            {
                List<Pattern> list;
                if (!multi.TryGetValue(p.raws[0], out list)) multi[p.raws[0]] = list = new List<Pattern>();
                int i = 0;
                while (i < list.Count && list[i].raws.Count >= p.raws.Count) i++;
                list.Insert(i, p);
            }
        }

        /// <summary>
        /// Registers a pattern read from a .3dn file (GameProfile.AfterDeser through Pattern.AfterDeser).
        /// </summary>
        public static void AddLoaded(Pattern p)
        {
            lock (sync)
            {
                if (patterns.Contains(p) || tempPatterns.Contains(p)) return;
                (p.temp ? tempPatterns : patterns).Add(p);
                Index(p, p.temp);
                totalPattern3DCount = patterns.Count + tempPatterns.Count;
                Enqueue(p);
            }
        }

        /// <summary>
        /// Groups the frame's tiles into shapes: editor patterns first, at every tile that can be
        /// their first tile, then one shape per left-over tile, with a new temporary pattern for
        /// raw data never seen before.
        /// </summary>
        public static void Match(Frame frame, List<Tile> tiles, int count)
        {
            lock (sync)
            {
                for (int i = 0; i < count; i++)
                {
                    var tile = tiles[i];
                    List<Pattern> list;
                    if (tile.shape != null || !multi.TryGetValue(tile.raw, out list)) continue;
                    foreach (var p in list)
                    {
                        hits.Clear();
                        if (p.bg != tile.isBg || !p.Match(tile, frame.tileGrid, hits)) continue;
                        var shape = NewShape(frame, tile.isBg);
                        foreach (var t in hits) shape.AddTile(t);
                        Bind(frame, shape, p);
                        break;
                    }
                }
                for (int i = 0; i < count; i++)
                {
                    var tile = tiles[i];
                    if (tile.shape != null) continue;
                    int b = tile.isBg ? 1 : 0;
                    var shape = NewShape(frame, tile.isBg);
                    shape.AddTile(tile);
                    Pattern p;
                    if (!single[b].TryGetValue(tile.raw, out p) && !singleTemp[b].TryGetValue(tile.raw, out p))
                    {
                        p = new Pattern(shape);
                        Add(p, true);
                    }
                    Bind(frame, shape, p);
                }
            }
        }

        static Shape NewShape(Frame frame, bool bg)
        {
            var shape = Shape.Get();
            shape.Init(frame.tileGrid, bg);
            shape.Owner = frame;
            frame.shapes.Add(shape);
            return shape;
        }

        static void Bind(Frame frame, Shape shape, Pattern p)
        {
            shape.Bind(p);
            for (int k = 0; k < shape.Count; k++)
            {
                frame.shapes3D.Add(shape[k]);
                frame.tile3DCount += shape.tiles.Count;
            }
        }

        /// <summary>
        /// Main thread: builds queued meshes until endTime (at least one pattern per call).
        /// </summary>
        public static void Process(Func<float> now, float endTime)
        {
            do
            {
                Pattern p;
                bool invalid;
                lock (sync)
                {
                    if (pending.Count == 0) return;
                    p = pending.Dequeue();
                    queued.Remove(p);
                    invalid = dirty.Remove(p);
                }
                if (invalid) p.InvalidateMesh();
                p.PrepareMesh();
                lock (sync)
                {
                    if (!queued.Contains(p) && (patterns.Contains(p) || tempPatterns.Contains(p)))
                        readyPattern3DCount = Math.Min(totalPattern3DCount, readyPattern3DCount + 1);
                }
            } while (now() < endTime);
        }
    }
}
