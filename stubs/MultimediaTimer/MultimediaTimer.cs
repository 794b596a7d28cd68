// Stand-in for System.Timers.MultimediaTimer (a winmm timeSetEvent wrapper): a background thread that calls Elapsed every period.
using System.Diagnostics;
using System.Threading;

namespace System.Timers
{
    public class MultimediaTimer
    {
        public Action Elapsed;
        private readonly uint period;
        private volatile bool running;

        public MultimediaTimer(uint periodMs)
        {
            period = Math.Max(1u, periodMs);
        }

        public void Start()
        {
            if (running)
                return;
            running = true;
            var thread = new Thread(Run) { IsBackground = true, Name = "MultimediaTimer" };
            thread.Start();
        }

        public void Stop()
        {
            running = false;
        }

        private void Run()
        {
            var watch = Stopwatch.StartNew();
            long next = period;
            while (running)
            {
                long wait = next - watch.ElapsedMilliseconds;
                if (wait > 0)
                {
                    Thread.Sleep((int)wait);
                    continue;
                }
                // After a long stall the schedule restarts from now instead of firing a burst.
                long now = watch.ElapsedMilliseconds;
                next = now - next > period ? now + period : next + period;
                Elapsed?.Invoke();
            }
        }
    }
}
