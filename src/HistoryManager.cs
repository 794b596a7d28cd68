using UnityEngine;
using DalvaRen.Utils;

namespace DalvaRen
{
    /// <summary>
    /// Keeps up to 30 save states, one every 60 emulated frames, in a ring buffer for rollback.
    /// </summary>
    public class HistoryManager:MonoBehaviour
    {
        const int Distance = 60;
        const int MaxSave = 30;

        public static HistoryManager Ins;

        int count=0;

        public int Count => count;

        int tail=0;

        byte[][] states;

        Engine engine;

        void Awake()
        {
            states = new byte[MaxSave][];
            Ins = this;
        }

        void Start()
        {
            Reset();
            engine = Engine.Ins;
            engine.onStartFrame += OnFrame;
            engine.onStart += OnStart;
            engine.onLoad += OnStart;
            engine.onReset += OnStart;
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        void OnSettingChanged(object sender,System.ComponentModel.PropertyChangedEventArgs args)
        {
            if(args.PropertyName=="CoreId")
            {
                Reset();
            }
        }

        void Reset()
        {
            count = 0;
            tail = 0;
            for (int i = 0; i<states.Length;i++)
            {
                states[i] = null;
            }
        }

        void OnStart()
        {
            Reset();
        }

        void OnFrame()
        {
            // At 60 frames apart, the 30 slots hold about 1800 frames of history.
            if (Engine.Ins.core.FrameCounter % Distance == 0)
            {
                // Once the buffer is full, count stays at 30 and the newest state overwrites the
                // oldest.
                if (count < states.Length)
                    count++;
                states[tail] = engine.core.SaveState();
                // tail always points at the next slot to write, one past the newest state.
                tail = (tail + 1) % states.Length;
            }
        }

        public byte[] Rollback(int snapshotsBack)
        {
            // Counted in snapshots, not frames: 0 selects the newest, 1 the one before.
            return RollbackTo(count - 1 - snapshotsBack);
        }

        public byte[] RollbackTo(int index)
        {
            // An index outside 0..count-1 (such as one going back past the oldest snapshot) is
            // rejected, so the snapshots and count are kept.
            if (index >= 0 && index < count)
            {
                int back = count - index;
                tail = (tail + states.Length - back) % states.Length;
                for (int i = 1; i < back; i++)
                {
                    states[(tail + i) % states.Length] = null;
                }
                // Later snapshots are discarded and tail points at the restored one, so the next
                // capture, taken at the restored frame, replaces it and continues from there.
                count = index;
                return states[tail];
            }
            return null;
        }
    }
}
