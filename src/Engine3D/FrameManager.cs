using System;
using System.Collections.Generic;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// Passes frames from the emulation thread to the main thread and holds the editor's
    /// selection. The emulation thread builds into a pooled frame that is neither the latest
    /// one, the one shown (online) nor the pinned one; the main thread takes the latest as the
    /// online frame.
    /// </summary>
    public class FrameManager
    {
        public static FrameManager Ins { get; private set; } = new FrameManager();

        readonly object sync = new object();
        readonly List<Frame> pool = new List<Frame>();
        readonly Frame empty = new Frame();
        Frame latest, online, pinned;
        bool newPatternTracked;

        public Tracker tracker = new Tracker(false);
        public event Action onNewPatternTracked = delegate { };
        public List<Pattern3D> SelectedShape3Ds = new List<Pattern3D>();
        public List<TileObject> SelectedTiles = new List<TileObject>();

        public FrameManager()
        {
            tracker.onNewPatternTracked += p => newPatternTracked = true;
        }

        public SelectionMode Mode
        {
            get { return SettingManager.Ins.SelectionMode; }
            set { SettingManager.Ins.SelectionMode = value; }
        }

        public Pattern3D SelectedShape3D { get { return SelectedShape3Ds.Count > 0 ? SelectedShape3Ds[0] : null; } }

        public Frame OnlineFrame { get { return online ?? empty; } }

        /// <summary>
        /// Emulation thread: a free frame to build into.
        /// </summary>
        public Frame GetBuildFrame()
        {
            lock (sync)
            {
                foreach (var f in pool)
                    if (f != latest && f != online && f != pinned) return f;
                var frame = new Frame();
                pool.Add(frame);
                return frame;
            }
        }

        public void Publish(Frame frame)
        {
            lock (sync) latest = frame;
        }

        /// <summary>
        /// Main thread: the newest finished frame becomes the online frame (the same one again
        /// when nothing new came). The tracker follows its shape into it.
        /// </summary>
        public Frame GetNewOnlineFrame()
        {
            bool changed = false;
            lock (sync)
            {
                if (latest != null)
                {
                    online = latest;
                    latest = null;
                    changed = true;
                }
            }
            if (changed)
            {
                RemapSelection(online);
                if (tracker.Running)
                {
                    var shape = tracker.Track(online);
                    if (shape != null && Mode == SelectionMode.Shape3D)
                    {
                        SelectedShape3Ds.Clear();
                        SelectedShape3Ds.Add(shape.shape3D);
                    }
                    if (newPatternTracked)
                    {
                        newPatternTracked = false;
                        onNewPatternTracked();
                    }
                }
            }
            return OnlineFrame;
        }

        public void ReleaseOnlineFrame()
        {
        }

        /// <summary>
        /// Keeps the newest frame from being rebuilt until ReleasePinnedFrame.
        /// </summary>
        public Frame PinNewFrame()
        {
            lock (sync)
            {
                pinned = latest ?? online ?? empty;
                return pinned;
            }
        }

        public void ReleasePinnedFrame()
        {
            lock (sync) pinned = null;
        }

        // Selected shapes of the old frame become the new frame's shapes of the same pattern.
        void RemapSelection(Frame frame)
        {
            for (int i = SelectedShape3Ds.Count - 1; i >= 0; i--)
            {
                var old = SelectedShape3Ds[i];
                var found = old == null ? null : frame.shapes3D.Find(p => p.refPattern3D == old.refPattern3D);
                if (found == null) SelectedShape3Ds.RemoveAt(i);
                else SelectedShape3Ds[i] = found;
            }
        }

        public void InteractWithTile(TileObject tileObj)
        {
            if (Mode == SelectionMode.Tile)
            {
                if (!SelectedTiles.Remove(tileObj)) SelectedTiles.Add(tileObj);
            }
            else if (tileObj.shape3D != null && !SelectedShape3Ds.Remove(tileObj.shape3D))
                SelectedShape3Ds.Add(tileObj.shape3D);
        }

        public bool SomethingIsSelected()
        {
            return Mode == SelectionMode.Tile ? SelectedTiles.Count > 0 : SelectedShape3Ds.Count > 0;
        }

        public bool IsSelected(TileObject tileObj)
        {
            return Mode == SelectionMode.Tile ? SelectedTiles.Contains(tileObj) : SelectedShape3Ds.Contains(tileObj.shape3D);
        }

        public void ClearSelection()
        {
            SelectedShape3Ds.Clear();
            SelectedTiles.Clear();
        }

        /// <summary>
        /// Moves the selection to the previous 3D shape of the same 2D shape (the pattern's
        /// clones), wrapping around.
        /// </summary>
        public void MoveBack()
        {
            Move(-1);
        }

        public void MoveNext()
        {
            Move(1);
        }

        void Move(int step)
        {
            var sel = SelectedShape3D;
            if (sel == null || sel.shape == null || sel.shape.Count < 2) return;
            var shape = sel.shape;
            int i = 0;
            while (i < shape.Count && shape[i] != sel) i++;
            SelectedShape3Ds[0] = shape[(i + step + shape.Count) % shape.Count];
        }
    }
}
