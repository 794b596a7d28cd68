/*
 * Main-thread dispatch for actions, a generic swap, packing a Color32 into an int and back, and
 * queries on the three flags of a ColorSet.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading;
using UnityEngine;

namespace DalvaRen.Utils
{
    public static class Misc
    {
        /// <summary>
        /// Runs inline on the main thread; from any other thread it queues through
        /// UnityThreadHelper.Dispatcher and returns at once without waiting.
        /// </summary>
        public static void RunInMainThread(this Action a)
        {
            if (UnityThreadHelper.IsMainThread())
                a.Invoke();
            else
            { 
                UnityThreadHelper.Dispatcher.Dispatch(a);
            }
        }
        
        /// <summary>
        /// Each call waits on a flag of its own, set once its action has finished (or thrown); it
        /// is read with Volatile so the waiting loop sees the write made on the main thread.
        /// </summary>
        public static void SyncRunInMainThread(this Action a, int step = 0)
        {
            // step is the sleep in milliseconds between checks, where 0 only yields the time
            // slice; an exception thrown by a is not passed back to this caller.
            if (!UnityThreadHelper.IsMainThread())
            {
                bool sync = false;
                UnityThreadHelper.Dispatcher?.Dispatch(() =>
                {
                    try { a.Invoke(); }
                    finally { Volatile.Write(ref sync, true); }
                });

                while (!Volatile.Read(ref sync))
                    Thread.Sleep(step);
            }
            else
            {
                a.Invoke();
            }
        }

        public static void Swap<T>(ref T lhs, ref T rhs)
        {
            T temp;
            temp = lhs;
            lhs = rhs;
            rhs = temp;
        }

        /// <summary>
        /// Packs as 0xAARRGGBB, so a=255, r=0x11, g=0x22, b=0x33 gives 0xFF112233, a negative int
        /// because alpha fills the sign bit.
        /// </summary>
        public static int Color2Int(this Color32 color) 
            => (color.a << 24) | (color.r << 16) | (color.g << 8) | color.b;

        /// <summary>
        /// Reads only the low three bytes as RGB and always sets alpha to 255, so a round trip
        /// through Color2Int loses the alpha.
        /// </summary>
        public static Color32 Int2Color(this int color)
        {
            byte r = (byte) (color >> 16);
            byte g = (byte) (color >> 8);
            byte b = (byte) (color >> 0);

            return new Color32(r, g, b, 255);
        }

        public static int FlagCount(ColorSet set)
        {
            int count = 0;
            if ((set & ColorSet.COLOR1) != 0) count++;
            if ((set & ColorSet.COLOR2) != 0) count++;
            if ((set & ColorSet.COLOR3) != 0) count++;
            return count;
        }

        /// <summary>
        /// Returns a 1-based position, checked in the order COLOR1, COLOR2, COLOR3, or 0 when none
        /// is set.
        /// </summary>
        public static int GetFirstFlagIndex(ColorSet set)
        {
            if ((set & ColorSet.COLOR1) != 0)
                return 1;
            if ((set & ColorSet.COLOR2) != 0)
                return 2;
            if ((set & ColorSet.COLOR3) != 0)
                return 3;
            return 0;
        }
    }
}
