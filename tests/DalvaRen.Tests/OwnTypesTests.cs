using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using DalvaRen.Utils;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    [Collection("Player")]
    public class OwnTypesTests
    {
        /// <summary>
        /// The eight bits the NES reads from a port after a strobe, in shift order.
        /// </summary>
        static int[] ReadPort(int inputs, int port)
        {
            var input = new DefaultCore.Input { getInput = i => (inputs >> (8 * i)) & 0xff };
            input.InputWrite(1);
            input.InputWrite(0);
            var bits = new int[8];
            for (int i = 0; i < 8; i++)
                bits[i] = input.InputRead(port) & 1;
            return bits;
        }

        [Fact]
        public void Fm2FrameReachesTheCoreInNesShiftOrder()
        {
            var path = Path.Combine(Path.GetTempPath(), "owntypes-" + Guid.NewGuid().ToString("N") + ".fm2");
            File.WriteAllText(path, "version 3\n|0|R...T..A|.L....B.||\n");
            var movie = new GameObject("movie").AddComponent<Movie>();
            // What Movie.Start does first (its Start also needs a running Engine).
            typeof(Movie).GetField("inputs", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(movie, new List<int>());
            var mode = SettingManager.Ins.MovieMode;
            try
            {
                SettingManager.Ins.MovieMode = SettingManager.MovieModeT.PLAYBACK;
                movie.Load(path);
                int frame0 = movie.GetInputs(0);
                // Shift order: A, B, Select, Start, Up, Down, Left, Right.
                Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 0, 1 }, ReadPort(frame0, 0));
                Assert.Equal(new[] { 0, 1, 0, 0, 0, 0, 1, 0 }, ReadPort(frame0, 1));
            }
            finally
            {
                SettingManager.Ins.MovieMode = mode;
                File.Delete(path);
            }
        }

        [Fact]
        public void AccEstimatorGivesTheAccelerationOfTheNewestSamples()
        {
            PlayerLoopHost.Reset();
            PlayerLoopHost.RunFrame();
            // As ScriptPad feeds it, one velocity a frame; the velocity grows by 1 a frame.
            var estimator = new AccEstimator();
            for (int i = 0; i < 6; i++)
                estimator.AddSample(new Vector3(i, 0, 0));
            Assert.Equal(1 / Time.deltaTime, estimator.GetAcceleration().x, 2);
        }

        [Fact]
        public void SyncRunInMainThreadWaitsForItsOwnActionEvenWhenOneThrows()
        {
            PlayerLoopHost.Reset();
            PlayerLoopHost.RunFrame();
            Task<T> Worker<T>(Func<T> f) => Task.Factory.StartNew(f, TaskCreationOptions.LongRunning);
            void Frames(Func<bool> done) { var end = DateTime.Now.AddSeconds(10); while (!done() && DateTime.Now < end) PlayerLoopHost.RunFrame(); }
            // A second worker thread's call made while the first one's action runs on the main thread.
            bool ran = false;
            Task<bool> second = null;
            var first = Worker(() =>
            {
                Misc.SyncRunInMainThread(() =>
                {
                    second = Worker(() => { Misc.SyncRunInMainThread(() => { Thread.Sleep(100); ran = true; }); return ran; });
                    Thread.Sleep(100);
                });
                return true;
            });
            Frames(() => first.IsCompleted && second?.IsCompleted == true);
            Assert.True(second.Result);
            var failing = Worker(() => { Misc.SyncRunInMainThread(() => throw new InvalidOperationException()); return true; });
            Frames(() => failing.IsCompleted);
            Assert.True(failing.IsCompleted);
        }

        [Fact]
        public void KeyboardKeysReachTheCoreAsTheirNesButtons()
        {
            PlayerLoopHost.Reset();
            try
            {
                new GameObject("info").AddComponent<Info>();
                var pads = new GameObject("pads").AddComponent<Gamepads>();
                // Player 1's default keys: X = A, Return = Start, LeftArrow = Left, F5 = RotLeft.
                Input.reader = new StringReader("X Return LeftArrow F5\n");
                PlayerLoopHost.RunFrame();
                Assert.True(pads.Pressed(NesButton.STICK_RIGHTX_0) && pads.Pressed(NesButton.LEFT));
                // What Engine.RunFrame hands the core when no movie plays.
                int inputs = pads.GetInput(0) | (pads.GetInput(1) << 8);
                Assert.Equal(new[] { 1, 0, 0, 1, 0, 0, 1, 0 }, ReadPort(inputs, 0));
            }
            finally
            {
                PlayerLoopHost.Reset();
            }
        }
    }
}
