/*
 * Tests for the Lua scripting layer: scripts are built through the shared ScriptManager.Ins, and
 * the tests check their start functions, console strings, input masks, persistence through Save3DN
 * and Load3DN, and a live emulator run. The constructor clears the manager and hooks the four
 * static Script events into one log, with each entry prefixed by its kind. Tests then assert on
 * that log in order. Dispose unhooks the same delegates and clears the manager again, so no
 * scripts or handlers carry over into the next test.
 */
using System;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>
    /// xUnit runs tests that share a collection one at a time, which matters because
    /// ScriptManager.Ins and the Script events are static.
    /// </summary>
    [Collection("Lua")]
    public class LuaTests : IDisposable
    {
        readonly List<string> log = new List<string>();
        /// <summary>
        /// The handlers are kept in fields because `-=` in Dispose removes a delegate only if it is
        /// the same instance that was added.
        /// </summary>
        readonly Action<string> output, input, error;
        readonly Action clear;

        public LuaTests()
        {
            TestSettings.DropListeners();
            ScriptManager.Ins.Clear();
            Script.onNewOutput += output = s => log.Add("out:" + s);
            Script.onNewInput += input = s => log.Add("in:" + s);
            Script.onNewError += error = s => log.Add("err:" + s);
            Script.onClear += clear = () => log.Add("clear");
        }

        public void Dispose()
        {
            Script.onNewOutput -= output;
            Script.onNewInput -= input;
            Script.onNewError -= error;
            Script.onClear -= clear;
            ScriptManager.Ins.Clear();
        }

        [Fact]
        public void CreatedScriptStartsAndReadsSettingsAndEnums()
        {
            var m = ScriptManager.Ins;
            // The script prints three values joined by tabs: whether RenderMode equals the enum
            // cast from its own name, whether ZLayer cast from 2 is L1, and MsgType cast from 1.
            // The enum prints as its name followed by ": 1".
            var ok = m.CreateNewScript("cfg", "function start() local S = CS.DalvaRen.SettingManager.Ins print(S.RenderMode == CS.DalvaRen.Engine3D.RenderAlgo.__CastFrom('"
                + SettingManager.Ins.RenderMode + "'), CS.DalvaRen.Engine3D.ZLayer.__CastFrom(2) == CS.DalvaRen.Engine3D.ZLayer.L1, CS.DalvaRen.UI.NotificationManager.MsgType.__CastFrom(1)) end", "cfg", true);
            ok.RunStart();
            Assert.Equal(new[] { "out:true\ttrue\t" + (DalvaRen.UI.NotificationManager.MsgType)1 + ": 1" }, log);
            // 'ui' is not a ZLayer name, so the cast fails. The error flag is set only on this
            // script, and log[1] holds the message because log[0] is the first script's print.
            var bad = m.CreateNewScript("bad", "function start() CS.DalvaRen.Engine3D.ZLayer.__CastFrom('ui') end", "cfg", true);
            bad.RunStart();
            Assert.True(bad.error);
            Assert.False(ok.error);
            Assert.Contains("invalid string for DalvaRen.Engine3D.ZLayer!", log[1]);
        }

        [Fact]
        public void ScriptsSurviveSave3DNAndLoad3DN()
        {
            new GameObject("info").AddComponent<Info>();
            SettingManager.Ins.Load();
            Info.RomName = "luatest.nes";
            var m = ScriptManager.Ins;
            m.CreateNewScript("b", "function start() print('b started') end", "x, y", true);
            m.CreateNewScript("a", "function start() print('a started') end", "z", false);
            // After the round trip the scripts come back ordered by name ("a" before "b", though
            // "b" was made first). The tags "x, y" come back as "x,y".
            Engine3D.Engine3D.Save3DN();
            Engine3D.Engine3D.Load3DN();
            Assert.Equal(2, m.Count);
            Assert.Equal(new[] { "a", "b" }, new[] { m.GetScript(0).name, m.GetScript(1).name });
            Assert.False(m.GetScript("a").enable);
            Assert.Equal("x,y", m.GetScript("b").TagStr);
            Assert.Equal("function start() print('b started') end", m.GetScript("b").Source);
            // There is exactly one entry, and RunStart was never called here, so the load started
            // only the enabled script, and only once.
            Assert.Equal(new[] { "out:b started" }, log);
        }

        /// <summary>
        /// Polls every 10 ms and fails the test once 10 s pass. The engine runs on its own thread,
        /// so its state must be waited for.
        /// </summary>
        static void WaitFor(Func<bool> done)
        {
            var sw = System.Diagnostics.Stopwatch.StartNew();
            while (!done())
            {
                Assert.True(sw.ElapsedMilliseconds < 10000, "timed out");
                System.Threading.Thread.Sleep(10);
            }
        }

        [Fact]
        public void ScriptedPadReachesTheCoreAndDataSurvivesASaveState()
        {
            var go = new GameObject("lua-main");
            go.AddComponent<Info>();
            SettingManager.Ins.Load();
            go.AddComponent<Gamepads>();
            go.AddComponent<CameraControl>();
            go.AddComponent<MouseZapper>().CheckEnable();
            Movie.Ins = go.AddComponent<Movie>();
            go.AddComponent<ScriptPad>();
            // NMI: $11 = pad 1 button A; reset: NMI on, loop.
            var rom = new byte[16 + 16384 + 8192];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, 1 }.CopyTo(rom, 0);
            new byte[] { 0xA9, 0x80, 0x8D, 0x00, 0x20, 0x4C, 0x05, 0xE0 }.CopyTo(rom, 16 + 8192);
            new byte[] { 0xA9, 0x01, 0x8D, 0x16, 0x40, 0xA9, 0x00, 0x8D, 0x16, 0x40, 0xAD, 0x16, 0x40, 0x29, 0x01, 0x85, 0x11, 0x40 }.CopyTo(rom, 16 + 8192 + 0x100);
            new byte[] { 0x00, 0xE1, 0x00, 0xE0, 0x00, 0xE0 }.CopyTo(rom, 16 + 16384 - 6);
            // A fresh temp folder keeps this run's ROM and save state apart from other runs.
            var dir = System.IO.Directory.CreateTempSubdirectory("lua").FullName;
            var romPath = System.IO.Path.Combine(dir, "pad.nes");
            var savPath = System.IO.Path.Combine(dir, "pad.sav");
            System.IO.File.WriteAllBytes(romPath, rom);
            var engine = Engine.Init();
            Engine3D.Engine3D.Init(engine.info);
            engine.onEnd += () => { };
            try
            {
                engine.SetCmd(Engine.CMD.LoadRom, romPath);
                WaitFor(() => engine.IsRunning);
                Assert.Equal(0, engine.core.PeekMemory(0x11));
                var m = ScriptManager.Ins;
                // start stores 42 in Data[3]. input reports bit 0x01 for pad 0 and nothing for any
                // other pad, so the ROM's NMI should copy 1 into $11.
                m.CreateNewScript("pad", "function start() CS.DalvaRen.Engine3D.ScriptManager.Ins.Data[3] = 42 end function input(pad) return pad == 0 and 1 or 0 end", "pad", true).RunStart();
                WaitFor(() => engine.core.PeekMemory(0x11) == 1);
                Assert.Equal(42f, m.Data[3]);
                engine.SetCmd(Engine.CMD.SaveState, savPath);
                WaitFor(() => engine.RomPath == savPath);
                // Zeroing Data[3] before loading the state means that seeing 42 again proves the
                // state file carried the script data.
                m.Data[3] = 0;
                engine.SetCmd(Engine.CMD.LoadState, savPath);
                WaitFor(() => m.Data[3] == 42f && engine.IsRunning);
                Assert.Empty(log);
            }
            finally
            {
                engine.SetCmd(Engine.CMD.Quit);
                // The signal wakes the engine thread so it picks up Quit. Join waits at most 5 s.
                engine.signal.Set();
                engine.thread.Join(5000);
                // The engine thread's exit posts Application.Quit to the main thread: run it here, not in the next scene.
                UnityThreadHelper.Dispatcher.ProcessTasks();
            }
        }

        [Fact]
        public void ConsoleOutputAndErrorsReachTheEvents()
        {
            // Each string is logged as "in:" first. print joins its values with tabs and shows nil
            // as "nil". A returned value is printed. Runtime and syntax errors carry the chunk
            // name "console". clear() fires onClear.
            Script.DoString("print('a', 1 + 1, nil)");
            Script.DoString("return 3");
            Script.DoString("error('bad')");
            Script.DoString("x =");
            Script.DoString("clear()");
            Assert.Equal(new[] { "in:print('a', 1 + 1, nil)", "out:a\t2\tnil", "in:return 3", "out:3", "in:error('bad')",
                "err:[string \"console\"]:1: bad", "in:x =", "err:[string \"console\"]:1: unexpected symbol near <eof>", "in:clear()", "clear" }, log);
        }

        [Fact]
        public void InputMaskJoinsEnabledScriptsAndSkipsFailedOnes()
        {
            var m = ScriptManager.Ins;
            m.CreateNewScript("a", "function input(pad) return pad == 0 and 0x01 or 0x80 end", "pad", true);
            var off = m.CreateNewScript("b", "function input(pad) return 0x08 end", "pad", false);
            // This input works on its first call and throws on its second, because the global n
            // counts the calls.
            var bad = m.CreateNewScript("c", "n = 0 function input(pad) n = n + 1 if n > 1 then error('late') end return 0x10 end", "pad", true);
            // For pad 0, a gives 0x01, b is disabled, and c gives 0x10 on its first call: 0x01 |
            // 0x10 = 0x11. The pad 1 call then makes c throw, leaving only a's 0x80.
            Assert.Equal(0x11, m.RunInputProcess(0));
            Assert.Equal(0x80, m.RunInputProcess(1));
            Assert.True(bad.error);
            // The error text is prefixed with the script's name before the Lua location.
            Assert.Equal(new[] { "err:c: [string \"c\"]:1: late" }, log);
            // c keeps its error flag and stays skipped, so only a's bit is left. Enabling b adds
            // 0x08 (0x09), and deleting it drops that bit again.
            Assert.Equal(0x01, m.RunInputProcess(0));
            off.enable = true;
            Assert.Equal(0x09, m.RunInputProcess(0));
            off.Delete();
            Assert.Null(m.GetScript("b"));
            Assert.Equal(0x01, m.RunInputProcess(0));
        }
    }
}
