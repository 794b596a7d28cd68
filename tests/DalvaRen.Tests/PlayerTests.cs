/*
 * Each test builds the player scene in one mode and replaces its keyboard input with a queue of
 * lines. It then drives the scene by calling PlayerLoopHost.RunFrame from the test thread. Every
 * file the player writes goes under a fresh temp folder named through DALVAREN_DATA, so tests
 * check settings, quick saves, .3dn profiles, exports and save slots as real files there. Start
 * resets the host before building, Type queues one line per frame, and Until keeps running frames
 * while it waits on the engine thread. Dispose waits for any load to end, quits, and resets the
 * host for the next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using DalvaRen.UI;
using Player;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>Runs the player's scene in-process on a tiny ROM (its NMI counts frames at $10), typing lines as stdin would.</summary>
    [Collection("Player")]
    public class PlayerTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance per test, so each test gets its own folder and only sees
        /// files it produced itself.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "dalvaren-player-" + Guid.NewGuid().ToString("N"));
        readonly string rom;
        readonly Lines lines = new Lines();

        /// <summary>Standard input that never ends: the queued lines, then empty lines.</summary>
        class Lines : TextReader
        {
            public readonly System.Collections.Generic.Queue<string> queue = new System.Collections.Generic.Queue<string>();
            public override string ReadLine() => queue.Count > 0 ? queue.Dequeue() : "";
        }

        public PlayerTests()
        {
            Directory.CreateDirectory(data);
            // The variable is set before any scene is built, and the tests then look for the
            // player's files under this folder.
            Environment.SetEnvironmentVariable("DALVAREN_DATA", data);
            var d = new byte[16 + 16384 + 8192];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, 1 }.CopyTo(d, 0);
            new byte[]
            {
                0x78, 0xA2, 0xFF, 0x9A,                                                     // SEI; LDX #$FF; TXS
                0xA9, 0x3F, 0x8D, 0x06, 0x20, 0xA9, 0x00, 0x8D, 0x06, 0x20,                 // PPU address $3F00
                0xA9, 0x0F, 0x8D, 0x07, 0x20, 0xA9, 0x21, 0x8D, 0x07, 0x20,                 // palette 0F 21
                0xA9, 0x20, 0x8D, 0x06, 0x20, 0xA9, 0x43, 0x8D, 0x06, 0x20, 0xA9, 0x01, 0x8D, 0x07, 0x20, // tile 1 at $2043
                0xA9, 0x00, 0x8D, 0x05, 0x20, 0x8D, 0x05, 0x20,                             // scroll 0,0
                0xA9, 0x80, 0x8D, 0x00, 0x20, 0xA9, 0x08, 0x8D, 0x01, 0x20,                 // NMI on, background on
                0x4C, 0x39, 0xE0                                                            // JMP to itself
            }.CopyTo(d, 16 + 8192);
            new byte[] { 0xE6, 0x10, 0x40 }.CopyTo(d, 16 + 8192 + 0x100);                   // NMI: INC $10; RTI
            new byte[] { 0x00, 0xE1, 0x00, 0xE0, 0x00, 0xE0 }.CopyTo(d, 16 + 16384 - 6);
            d[16 + 16384 + 16] = 0x81;                                                      // tile 1: two pixels
            File.WriteAllBytes(rom = Path.Combine(data, "tiny.nes"), d);
        }

        public void Dispose()
        {
            // A command sent while a load runs is dropped when it ends (Engine.WaitLoading), so quit after it.
            if (Engine.Ins != null && !Engine.Ins.quitting) { Until(() => !Engine.Ins.IsLoading); Emulator.Ins.Quit(); Until(() => PlayerLoopHost.quitting); }
            PlayerLoopHost.Reset();
        }

        void Start(Mode mode)
        {
            PlayerLoopHost.Reset();
            TestSettings.DropListeners();
            Scene.Build(mode);
            Input.reader = lines;
            // One frame runs before any line is queued, so the scene starts before it gets input.
            PlayerLoopHost.RunFrame();
        }

        /// <summary>Types the lines, one a frame.</summary>
        void Type(params string[] input)
        {
            // The short sleep gives the engine thread time between frames.
            foreach (var l in input) { lines.queue.Enqueue(l); PlayerLoopHost.RunFrame(); Thread.Sleep(5); }
        }

        /// <summary>
        /// Runs frames rather than only sleeping, because main-thread work moves on only inside a
        /// frame. The final assertion turns a timeout into a failure.
        /// </summary>
        static void Until(Func<bool> done, int seconds = 20)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (!done() && DateTime.Now < end) { PlayerLoopHost.RunFrame(); Thread.Sleep(5); }
            Assert.True(done());
        }

        void Play()
        {
            Start(Mode.Rom);
            Emulator.Ins.Open(rom);
            // More than 10 engine frames and a counter above 5 at $10 show that the ROM's NMI is
            // running, not just that the engine has started.
            Until(() => Engine.Ins.IsRunning && Engine.Ins.frameCounter > 10 && Engine.Ins.core.PeekMemory(0x10) > 5);
        }

        /// <summary>Plays the ROM, saves its .3dn by Ctrl+D and quits; gives the .3dn's path.</summary>
        string Save3DNAndQuit()
        {
            Play();
            Type("LeftControl D");
            var profile = Path.Combine(data, "3dn", "tiny.3dn");
            Until(() => File.Exists(profile));
            Emulator.Ins.Quit();
            Until(() => PlayerLoopHost.quitting);
            return profile;
        }

        [Fact]
        public void StartRunsFramesAndExitSavesSettings()
        {
            Play();
            // Ctrl+X quits the player. The assertions check that quitting wrote setting.cfg and
            // that no frame threw.
            Type("LeftControl X");
            Until(() => PlayerLoopHost.quitting);
            Assert.True(File.Exists(Path.Combine(data, "setting.cfg")));
            Assert.Empty(PlayerLoopHost.exceptions);
        }

        [Fact]
        public void QuickSaveThenQuickLoadRestoresMemory()
        {
            Play();
            // The value 1 at $300 is the marker. It is changed to 2 after the quick save, so
            // reading 1 after Ctrl+Q proves the quick load restored it.
            Engine.Ins.core.WriteMemory(0x300, 1);
            Type("LeftControl S");
            Until(() => File.Exists(Path.Combine(data, Info.QuickSave)) && new FileInfo(Path.Combine(data, Info.QuickSave)).Length > 0);
            Thread.Sleep(200);
            Engine.Ins.core.WriteMemory(0x300, 2);
            Type("", "LeftControl Q");
            Until(() => Engine.Ins.core.PeekMemory(0x300) == 1);
        }

        [Fact]
        public void CtrlDSaves3DN()
        {
            Play();
            Type("LeftControl D");
            Until(() => File.Exists(Path.Combine(data, "3dn", "tiny.3dn")));
        }

        [Fact]
        public void ExportButtonWritesObjMtlPng()
        {
            Play();
            // The backdrop (one slanted triangle here) is mirrored on z like the shapes, its normals too.
            var n = new Vector3(0.6f, 0, -0.8f);
            Backdrop.Ins.GetComponent<MeshFilter>().sharedMesh = new Mesh { vertices = new[] { Vector3.zero, Vector3.right, Vector3.up }, normals = new[] { n, n, n }, uv = new Vector2[3], triangles = new[] { 0, 1, 2 } };
            Backdrop.Ins.Enable = true;
            Type("click ExportScene");
            var dir = Path.Combine(data, "Export", "view1");
            // Waits until each of .obj, .mtl and .png has at least one file in the folder that is
            // not empty.
            Until(() => Directory.Exists(dir) && new[] { ".obj", ".mtl", ".png" }.All(e => Directory.GetFiles(dir, "*" + e).Any(f => new FileInfo(f).Length > 0)));
            var w = Backdrop.Ins.transform.TransformDirection(n);
            Assert.Contains($"vn {w.x} {w.y} {-w.z} ", File.ReadAllLines(Directory.GetFiles(dir, "*.obj").Single()));
        }

        [Fact]
        public void ProfileModeImportsAndOpensAGame()
        {
            // The .3dn made in an earlier scene is imported through the profile UI. Each item is
            // clicked twice, then the game slot is chosen and the ROM is opened.
            var profile = Save3DNAndQuit();
            Start(Mode.Profile);
            Assert.Equal(SettingManager.EngineModeEnum.PROFILE, SettingManager.EngineMode);
            Type("", "click AddGameProfile");
            VRUIController.Ins.browser.GotoDirectory(Path.GetDirectoryName(profile));
            Type("click tiny.3dn", "click tiny.3dn", "click Tab Games", "click Games 0", "click Games 0");
            VRUIController.Ins.browser.GotoDirectory(data);
            Type("click tiny.nes", "click tiny.nes");
            Until(() => Engine.Ins.IsRunning && Emulator.Ins.CurrentGame?.Title == "tiny");
        }

        [Fact]
        public void ProfileModeKeepsAPointerRaycasterAfterARuntimeChange()
        {
            Start(Mode.Profile);
            // The flat start keeps the normal raycaster; OpenVR takes the curved one (no headset here: it then fails to load).
            Type("", "click Tab Setting", "click runtime", "click Item 1: OpenVR", "", "", "", "", "", "", "", "");
            var ui = VRUIController.Ins.transform.GetChild(0);
            // At least one GraphicRaycaster on the UI's first child must still be enabled.
            Assert.Contains(ui.GetComponents<UnityEngine.UI.GraphicRaycaster>(), r => r.enabled);
        }

        [Fact]
        public void PaginatorPadsFromTheSymmetricLayoutMargin()
        {
            Start(Mode.Profile);
            var grid = GameObject.Find("gameGrid").GetComponent<GameTileView>();
            grid.Layout = grid.gameObject.AddComponent<EasyLayoutNS.EasyLayout>();
            // The margin is (5, 7), and the bottom padding is expected to be 7, the margin's y.
            grid.Layout.Margin = new Vector2(5, 7);
            grid.gameObject.AddComponent<PaginatorFix>().ListView = grid;
            Type("", "", "", "");
            Assert.Equal(7f, grid.Layout.MarginBottom);
        }

        [Fact]
        public void NoVRListsTheGamesAtStartAndSavesAndLoadsASlot()
        {
            // Copying the profile into CustomProfiles makes it show in the NoVR game list from the
            // start.
            File.Copy(Save3DNAndQuit(), Path.Combine(data, "CustomProfiles", "tiny.3dn"));
            Start(Mode.NoVR);
            Assert.Equal("tiny", (GameObject.Find("Games 0").GetComponent<GameSlotItem>().item as Game)?.Title);
            Type("click Games 0", "click Games 0");
            NOVRUIController.Ins.browser.GotoDirectory(data);
            Type("click tiny.nes", "click tiny.nes");
            Until(() => Engine.Ins.IsRunning && Engine.Ins.core.PeekMemory(0x10) > 5);
            // The first save slot; its folder is the first scene's of this process (SaveStateDB.SavFolder is static).
            var sav = SaveStateDB.Ins["1"].path;
            // Deleting the slot file first means its later existence proves this save wrote it.
            File.Delete(sav);
            Engine.Ins.core.WriteMemory(0x300, 1);
            // Escape pauses the game, and the save and load tabs are used while paused.
            Type("Escape", "");
            Until(() => Engine.Ins.IsPaused);
            Type("", "click Tab Save", "click Save 0", "click Save 0");
            Until(() => File.Exists(sav) && new FileInfo(sav).Length > 0);
            Thread.Sleep(200);
            // Memory is set to 2 after the save, so reading 1 after loading slot 0 shows the slot
            // restored it.
            Engine.Ins.core.WriteMemory(0x300, 2);
            Type("click Tab Load", "click Load 0", "click Load 0");
            Until(() => Engine.Ins.core.PeekMemory(0x300) == 1);
        }
    }
}
