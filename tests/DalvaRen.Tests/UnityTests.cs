using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using DalvaRen.Utils;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>The stand-in engine's frame loop and keyboard, as the program's own code meets them.</summary>
    [Collection("Player")]
    public class UnityTests : IDisposable
    {
        public UnityTests() { PlayerLoopHost.Reset(); PlayerLoopHost.frameStep = 0.1f; }
        public void Dispose() => PlayerLoopHost.Reset();

        class Probe : MonoBehaviour
        {
            public readonly List<string> log = new List<string>();
            void Awake() => log.Add("Awake");
            IEnumerator Start()
            {
                log.Add("Start");
                yield return new WaitForSeconds(0.25f);
                log.Add("Waited " + Time.frameCount);
            }
            void Update() { if (Time.frameCount == 1) log.Add("Update"); }
        }

        [Fact]
        public void LoopDrivesMessagesCoroutinesAndMainThreadWork()
        {
            var probe = new GameObject("probe").AddComponent<Probe>();
            Assert.Equal(new[] { "Awake" }, probe.log);
            for (int i = 0; i < 4; i++) PlayerLoopHost.RunFrame();
            Assert.Equal(new[] { "Awake", "Start", "Update", "Waited 4" }, probe.log);

            int ranOn = -1;
            var t = new Thread(() => Misc.RunInMainThread(() => ranOn = Thread.CurrentThread.ManagedThreadId));
            t.Start(); t.Join();
            Assert.Equal(-1, ranOn);
            PlayerLoopHost.RunFrame();
            Assert.Equal(Thread.CurrentThread.ManagedThreadId, ranOn);
        }

        [Fact]
        public void KeyboardLineReachesGetKeyDownAndPadBinding()
        {
            Gamepads.configs = new Dictionary<string, string>();
            var kb = new Keyboard(0);
            kb.LoadConfig();
            Input.reader = new StringReader("LeftArrow X\n\n");
            PlayerLoopHost.RunFrame();
            Assert.True(Input.GetKeyDown(KeyCode.X));
            kb.Process();
            Assert.True(kb.Pressed(NesButton.Left) && kb.Pressed(NesButton.A) && !kb.Pressed(NesButton.B));
            PlayerLoopHost.RunFrame();
            Assert.True(Input.GetKeyUp(KeyCode.X));
            kb.Process();
            Assert.False(kb.Pressed(NesButton.Left));
        }
    }
}
