/*
 * Drives the desktop player scene frame by frame against a small ROM built in the constructor. It
 * checks the jobs the emulator runs: pausing and speed, history, save states, profiles, movies,
 * key binding, the mouse zapper, audio, camera keys, VR input and the texture editor. Frames gives
 * each frame one line of typed input through Input.reader and runs one PlayerLoopHost frame, and
 * Until repeats this until a condition holds or 20 seconds pass. The constructor waits until the
 * ROM runs and its NMI has counted frames at $10, and Dispose quits the emulator and resets the
 * host, so each test starts on a newly opened game.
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
    /// <summary>
    /// The jobs as the player's desktop scene runs them, on a ROM whose NMI counts frames at $10, reads pad 1 into $11
    /// (A in bit 7) and that plays a pulse tone.
    /// </summary>
    [Collection("Player")]
    public class JobTests : IDisposable
    {
        /// <summary>
        /// xUnit builds the class anew for each test, so each test gets its own temporary data
        /// folder.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "dalvaren-jobs-" + Guid.NewGuid().ToString("N"));
        readonly string rom;

        public JobTests()
        {
            Directory.CreateDirectory(data);
            // The player takes its data folder from DALVAREN_DATA.
            Environment.SetEnvironmentVariable("DALVAREN_DATA", data);
            // A 16-byte header, a 16384-byte block and an 8192-byte block; the reset code goes
            // 8192 bytes into the first block and the NMI handler 0x100 bytes after it.
            var d = new byte[16 + 16384 + 8192];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, 1 }.CopyTo(d, 0);
            new byte[]
            {
                0x78, 0xA2, 0xFF, 0x9A,                                                     // SEI; LDX #$FF; TXS
                0xA9, 0x3F, 0x8D, 0x06, 0x20, 0xA9, 0x00, 0x8D, 0x06, 0x20,                 // PPU address $3F00
                0xA9, 0x0F, 0x8D, 0x07, 0x20, 0xA9, 0x21, 0x8D, 0x07, 0x20,                 // palette 0F 21
                0xA9, 0x20, 0x8D, 0x06, 0x20, 0xA9, 0x43, 0x8D, 0x06, 0x20, 0xA9, 0x01, 0x8D, 0x07, 0x20, // tile 1 at $2043
                0xA9, 0x00, 0x8D, 0x05, 0x20, 0x8D, 0x05, 0x20,                             // scroll 0,0
                0xA9, 0x01, 0x8D, 0x15, 0x40, 0xA9, 0xBF, 0x8D, 0x00, 0x40,                 // pulse 1 on, constant volume 15
                0xA9, 0xFD, 0x8D, 0x02, 0x40, 0xA9, 0x00, 0x8D, 0x03, 0x40,                 // period $0FD
                0xA9, 0x80, 0x8D, 0x00, 0x20, 0xA9, 0x08, 0x8D, 0x01, 0x20,                 // NMI on, background on
                0x4C, 0x4D, 0xE0                                                            // JMP to itself
            }.CopyTo(d, 16 + 8192);
            new byte[]
            {
                0xE6, 0x10,                                                                 // INC $10
                0xA9, 0x01, 0x8D, 0x16, 0x40, 0xA9, 0x00, 0x8D, 0x16, 0x40, 0xA2, 0x08,     // strobe; LDX #8
                0xAD, 0x16, 0x40, 0x4A, 0x26, 0x11, 0xCA, 0xD0, 0xF7,                       // LDA $4016; LSR; ROL $11; DEX; BNE
                0x40                                                                        // RTI
            }.CopyTo(d, 16 + 8192 + 0x100);
            new byte[] { 0x00, 0xE1, 0x00, 0xE0, 0x00, 0xE0 }.CopyTo(d, 16 + 16384 - 6);
            d[16 + 16384 + 16] = 0x81;
            File.WriteAllBytes(rom = Path.Combine(data, "jobs.nes"), d);
            PlayerLoopHost.Reset();
            TestSettings.DropListeners();
            // The scene is built and runs one frame before the ROM is opened.
            Scene.Build(Mode.Rom);
            Frames("");
            Emulator.Ins.Open(rom);
            // $10 above 5 shows the NMI handler is running, which the pad, frame and history tests
            // rely on.
            Until(() => Engine.Ins.IsRunning && Engine.Ins.frameCounter > 10 && Core.PeekMemory(0x10) > 5);
        }

        public void Dispose()
        {
            // Quit only when an engine is up and not already quitting; waiting for
            // PlayerLoopHost.quitting lets the quit finish before Reset.
            if (Engine.Ins != null && !Engine.Ins.quitting) { Emulator.Ins.Quit(); Until(() => PlayerLoopHost.quitting); }
            PlayerLoopHost.Reset();
        }

        static ICore Core => Engine.Ins.core;

        static void Frames(string line, int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                // The line is the whole input for that frame; an empty line types nothing.
                Input.reader = new StringReader(line + "\n");
                PlayerLoopHost.RunFrame();
            }
        }

        /// <summary>Runs frames (typing the line in each) until done, for at most 20 seconds.</summary>
        static void Until(Func<bool> done, string line = "")
        {
            // The deadline is wall time, and the last assert fails the test if done never became
            // true.
            var end = DateTime.Now.AddSeconds(20);
            while (!done() && DateTime.Now < end) { Frames(line); Thread.Sleep(5); }
            Assert.True(done());
        }

        [Fact]
        public void PauseFrameAdvanceResetPlayAndSpeed()
        {
            var emu = Emulator.Ins;
            var engine = Engine.Ins;
            emu.Pause();
            Until(() => engine.IsPaused);
            Thread.Sleep(100);
            // After a settling wait, the counter has to stay put for 200 ms while paused.
            int frame = Core.FrameCounter;
            Thread.Sleep(200);
            Assert.Equal(frame, Core.FrameCounter);
            // RunFrame(3) moves exactly three frames and leaves the engine paused.
            emu.RunFrame(3);
            Until(() => Core.FrameCounter == frame + 3);
            Assert.True(engine.IsPaused);
            emu.TogglePlayPause();
            Until(() => engine.IsRunning && Core.FrameCounter > frame + 10);
            // Reset restarts the core's counter, so it falls below the value read earlier.
            emu.Reset();
            Until(() => Core.FrameCounter < frame);
            Assert.True(engine.IsRunning);
            emu.FastForward();
            // FastForward raises Speed only for a while before it returns to 1.
            Until(() => engine.Speed > 1);
            Until(() => engine.Speed == 1);
            var speed = SettingManager.Ins.GameSpeed;
            // F6 raises GameSpeed by one and F5 lowers it; the empty frame after each key releases
            // it, so each counts as one press.
            Frames("F6");
            Frames("");
            Assert.Equal(speed + 1, SettingManager.Ins.GameSpeed);
            Until(() => engine.Speed > 1);
            Frames("F5");
            Frames("");
            Assert.Equal(speed, SettingManager.Ins.GameSpeed);
            emu.Stop();
            Until(() => engine.IsStopped);
        }

        [Fact]
        public void HistoryPanelAndRollBackRestoreTheSnapshotTheyName()
        {
            // With fewer than three snapshots the roll back key has none to go back to: they are kept.
            int count = HistoryManager.Ins.Count;
            Assert.InRange(count, 1, 2);
            Emulator.Ins.RollBack();
            Thread.Sleep(200);
            Assert.True(HistoryManager.Ins.Count >= count);
            // Snapshots are taken every 60 core frames from frame 0: index 1 (0 = oldest) holds frame 60.
            Until(() => HistoryManager.Ins.Count >= 3);
            Emulator.Ins.Pause();
            Until(() => Engine.Ins.IsPaused);
            UIController.Ins.menuPanel.SelectTab("History");
            var panel = UnityEngine.Object.FindObjectOfType<HistoryController>();
            // Slider 1 picks index 1, frame 60; the core runs on after loading, so it is checked
            // between 60 and 90.
            panel.slider.value = 1;
            panel.button.onClick.Invoke();
            Until(() => Core.FrameCounter < 120);
            Assert.InRange(Core.FrameCounter, 60, 90);
            // The roll back key goes back two snapshots before the newest.
            Until(() => HistoryManager.Ins.Count >= 4);
            Emulator.Ins.Pause();
            Until(() => Engine.Ins.IsPaused);
            // Two before the newest is index Count - 3, at frame 60 * (Count - 3); with four
            // snapshots that is index 1, frame 60, and the core may run up to 30 frames past it
            // before the check.
            int frame = Core.FrameCounter, before = 60 * (HistoryManager.Ins.Count - 3);
            Emulator.Ins.RollBack();
            Until(() => Core.FrameCounter < frame);
            Assert.InRange(Core.FrameCounter, before, before + 30);
        }

        [Fact]
        public void SaveStateFileLoadsBackThroughOpen()
        {
            Core.WriteMemory(0x300, 1);
            // SaveState adds .sav to the given path; the 200 ms wait lets the write finish after
            // the file first appears.
            Emulator.Ins.SaveState(Path.Combine(data, "state1"));
            var sav = Path.Combine(data, "state1.sav");
            Until(() => File.Exists(sav) && new FileInfo(sav).Length > 0);
            Thread.Sleep(200);
            Core.WriteMemory(0x300, 2);
            int frame = Core.FrameCounter;
            Emulator.Ins.Open(sav);
            Until(() => Core.PeekMemory(0x300) == 1 && Engine.Ins.IsRunning);
            // The loaded state is from before the counter was read, so the counter drops.
            Assert.True(Core.FrameCounter < frame);
            // A ROM file with no extension opens as a ROM.
            var noExt = Path.Combine(data, "jobs");
            File.Copy(rom, noExt);
            Emulator.Ins.Open(noExt);
            Until(() => Engine.Ins.RomPath == noExt && Engine.Ins.IsRunning);
            // A state file whose body is corrupt leaves the game stopped, not playing a closed ROM.
            var bytes = File.ReadAllBytes(sav);
            // Keeps the first byte and as many bytes after it as it gives, then replaces the rest
            // with 200 bytes of 0xFF.
            File.WriteAllBytes(sav, bytes.Take(bytes[0] + 1).Concat(Enumerable.Repeat((byte)0xFF, 200)).ToArray());
            Emulator.Ins.Open(sav);
            // Waiting for loading to end and then 200 ms more shows the engine does not start
            // afterwards.
            Until(() => Engine.Ins.IsStopped);
            Until(() => !Engine.Ins.IsLoading);
            Thread.Sleep(200);
            Assert.True(Engine.Ins.IsStopped);
        }

        [Fact]
        public void ProfileSlotSavesLoadsAndDeletes()
        {
            Emulator.Ins.Save3DN();
            // The profile is written under data/3dn with the ROM's file name.
            var profile = Path.Combine(data, "3dn", "jobs.3dn");
            Until(() => File.Exists(profile) && new FileInfo(profile).Length > 0);
            Thread.Sleep(200);
            GameDB.Ins.ImportProfile(profile);
            // Importing the stored copy itself keeps it.
            var stored = Path.Combine(GameDB.CustomProfileFullPath, "jobs.3dn");
            GameDB.Ins.ImportProfile(stored);
            Assert.True(File.Exists(stored));
            // What JsonUtility calls on each saved rom.json entry, here one whose profile file is gone.
            new GameConfig { id = "gone" }.OnAfterDeserialize();
            var game = GameDB.Ins.GetList().Single(g => g.Title == "jobs");
            // Pointing the game entry at the ROM lets OpenGame start it.
            game.romPath = rom;
            Emulator.Ins.OpenGame(game);
            Until(() => Emulator.Ins.CurrentGame == game && Engine.Ins.IsRunning && Core.FrameCounter > 10);
            var slot = SaveStateDB.Ins["3"];
            Core.WriteMemory(0x300, 1);
            Emulator.Ins.SaveStateProfile(slot);
            Until(() => File.Exists(slot.path) && new FileInfo(slot.path).Length > 0);
            Thread.Sleep(200);
            // The slot records the game it was saved from.
            Assert.Equal(game.Id, slot.gameId);
            Core.WriteMemory(0x300, 2);
            Emulator.Ins.LoadStateProfile(slot);
            Until(() => Core.PeekMemory(0x300) == 1 && Engine.Ins.IsRunning);
            // Remove empties the slot and deletes its file.
            slot.Remove();
            Assert.True(slot.Empty);
            Assert.False(File.Exists(slot.path));
        }

        [Fact]
        public void MoviePlaybackPressesThePadThenClears()
        {
            var fm2 = Path.Combine(data, "a.fm2");
            // A header line and 20000 equal input lines, so the movie does not end during the
            // test; each line presses A, which the NMI puts in bit 7 of $11, reading 0x80.
            File.WriteAllLines(fm2, new[] { "version 3" }.Concat(Enumerable.Repeat("|0|.......A|........||", 20000)));
            var mode = SettingManager.Ins.MovieMode;
            // MovieMode is a shared setting, so finally restores it even when an assert fails.
            try
            {
                SettingManager.Ins.MovieMode = SettingManager.MovieModeT.PLAYBACK;
                Assert.Equal(0, Core.PeekMemory(0x11));
                // Loading a movie leaves the engine paused until Play.
                Engine.Ins.SetCmd(Engine.CMD.LoadMovie, fm2);
                Until(() => !Movie.Ins.IsEmpty && Engine.Ins.IsPaused);
                Emulator.Ins.Play();
                Until(() => Core.PeekMemory(0x11) == 0x80);
                // MovieClick drops the movie and pauses; with no movie, $11 goes back to 0 after
                // Play.
                UIController.Ins.MovieClick();
                Until(() => Movie.Ins.IsEmpty && Engine.Ins.IsPaused);
                Emulator.Ins.Play();
                Until(() => Core.PeekMemory(0x11) == 0);
            }
            finally
            {
                SettingManager.Ins.MovieMode = mode;
            }
        }

        [Fact]
        public void RecordingKeepsThePressedPadForPlayback()
        {
            var mode = SettingManager.Ins.MovieMode;
            try
            {
                SettingManager.Ins.MovieMode = SettingManager.MovieModeT.RECORDING;
                // Switching to recording pauses the engine; Play then records what is typed.
                Until(() => Engine.Ins.IsPaused);
                Emulator.Ins.Play();
                // Typing X each frame presses A until the game sees it in $11.
                Until(() => Core.PeekMemory(0x11) == 0x80, "X");
                Assert.False(Movie.Ins.IsEmpty);
                SettingManager.Ins.MovieMode = SettingManager.MovieModeT.PLAYBACK;
                // At least one recorded frame up to the current count carries the A bit.
                Assert.Contains(Enumerable.Range(0, Engine.Ins.frameCounter), f => (Movie.Ins.GetInputs(f) & (int)NesButton.A) != 0);
            }
            finally
            {
                SettingManager.Ins.MovieMode = mode;
            }
        }

        [Fact]
        public void ListenRebindsAKeyThatThenReachesTheCore()
        {
            // C is not yet bound to A, so $11 stays 0 while it is typed.
            Until(() => Core.PeekMemory(0x11) == 0, "C");
            // Listen waits for the next key for A on pad 0; the empty frames around C make it a
            // single press, which ends listening.
            Gamepads.Ins[0].Listen(0, (int)Gamepads.ActionIdent.A);
            Frames("");
            Frames("C");
            Frames("");
            Assert.False(Gamepads.Ins.IsListeningForBinding());
            Until(() => Core.PeekMemory(0x11) == 0x80, "C");
            // Binding X to A again puts the mapping back for the other tests that type X.
            Gamepads.Ins[0].Listen(0, (int)Gamepads.ActionIdent.A);
            Frames("");
            Frames("X");
            Frames("");
        }

        [Fact]
        public void MouseZapperTriggerAndAimReachThePort()
        {
            var setting = SettingManager.Ins;
            InputType p0 = setting.GetInputType(0), p1 = setting.GetInputType(1);
            try
            {
                // Port 1 becomes a zapper, served by MouseZapper.
                setting.SetInputType(InputType.Gamepad, InputType.Zapper);
                Assert.Same(MouseZapper.Ins, Gamepads.Ins.Zapper);
                // Aiming at 100, 100 sets bit 0x10 of port 1's input, and the line rclick none
                // clears it.
                Until(() => (Gamepads.Ins.GetInput(1) & 0x10) != 0, "mouse 100 100");
                Until(() => (Gamepads.Ins.GetInput(1) & 0x10) == 0, "rclick none");
                int x0 = 0, y0 = 0, x1 = 0, y1 = 0;
                MouseZapper.Ins.GetMousePos(ref x0, ref y0);
                Frames("mouse 900 500");
                MouseZapper.Ins.GetMousePos(ref x1, ref y1);
                // Moving right and down on screen raises x and lowers y, so y is reported upward.
                Assert.True(x1 > x0 && y1 < y0);
            }
            finally
            {
                // The input types are put back even on failure.
                setting.SetInputType(p0, p1);
            }
        }

        [Fact]
        public void PulseChannelReachesTheSpeaker()
        {
            float[] sound = null;
            // The pumped samples must swing by more than 0.1 between min and max; a flat signal
            // would not.
            Until(() => (sound = PlayerLoopHost.PumpAudio()).Max() - sound.Min() > 0.1f);
        }

        [Fact]
        public void CameraKeysToggleAndResetViewAndAnInvalidRomIsNotifiedInRed()
        {
            var cam = CameraControl.Ins;
            // F2 toggles the third-person view each time, and F4 puts the camera back at its local
            // origin.
            bool tpv = cam.IsTPV;
            Frames("F2");
            Frames("");
            Assert.Equal(!tpv, cam.IsTPV);
            Frames("F2");
            Frames("");
            Assert.Equal(tpv, cam.IsTPV);
            Camera.main.transform.localPosition = new Vector3(1, 2, 3);
            Frames("F4");
            Frames("");
            Assert.Equal(Vector3.zero, Camera.main.transform.localPosition);
            // Drawing through the render texture leaves only the UI layer out of the main camera, however often it is set.
            var s = SettingManager.Ins;
            int mask = cam.MainCam.cullingMask, scale = s.ResScaleIndex;
            // RenderMethod 1 changes the culling mask; a later resolution change must leave it as
            // it is, and RenderMethod 0 brings back the first mask.
            s.RenderMethod = 1;
            Frames("");
            int rtMask = cam.MainCam.cullingMask;
            s.ResScaleIndex = scale == 0 ? 1 : 0;
            Frames("");
            Assert.Equal(rtMask, cam.MainCam.cullingMask);
            s.RenderMethod = 0;
            s.ResScaleIndex = scale;
            Frames("");
            Assert.Equal(mask, cam.MainCam.cullingMask);
            var notRom = Path.Combine(data, "readme.txt");
            File.WriteAllText(notRom, "not a cartridge");
            Emulator.Ins.Open(notRom);
            // The true argument includes inactive children, so the text is found while the
            // notification is hidden.
            var text = NotificationManager.Ins.ui.GetComponentInChildren<UnityEngine.UI.Text>(true);
            Until(() => NotificationManager.Ins.ui.activeSelf && text.text == "Invalid rom file.");
            Assert.Equal(Color.red, text.color);
        }

        [Fact]
        public void ScriptPadUnderOpenVRWithoutAHeadEstimatorKeepsRunning()
        {
            // SteamVR pose components for both hands go under the main camera's parent; then the
            // runtime is switched to 1 while the ScriptPad runs for two frames.
            var rig = CameraControl.Ins.MainCam.transform.parent;
            foreach (var hand in new[] { Valve.VR.SteamVR_Input_Sources.LeftHand, Valve.VR.SteamVR_Input_Sources.RightHand })
            {
                var pose = new GameObject(hand.ToString()).AddComponent<Valve.VR.SteamVR_Behaviour_Pose>();
                pose.inputSource = hand;
                pose.transform.SetParent(rig, false);
            }
            SettingManager.Ins.SetRuntime(1);
            var pad = UnityEngine.Object.FindObjectOfType<ScriptPad>(true);
            pad.enabled = true;
            Frames("", 2);
            pad.enabled = false;
            SettingManager.Ins.SetRuntime(0);
            // Exceptions the host caught in those frames must not come from ScriptPad.
            Assert.DoesNotContain(PlayerLoopHost.exceptions, e => e.StackTrace.Contains("ScriptPad"));
        }

        [Fact]
        public void TexEditorInTheEditorPanelFillsTheShapeTexture()
        {
            // Each typed line is followed by an empty frame, so every click is a separate press.
            void Type(params string[] lines) { foreach (var line in lines) { Frames(line); Frames(""); } }
            Type("click Tab Editor", "click mode", "click Item 1: Shape3D", "click MenuButtonClick");
            var tile = UnityEngine.Object.FindObjectsOfType<TileObject>().First(t => t.shape3D != null);
            Type("click " + tile.name);
            Until(() => Engine.Ins.IsPaused);
            var pattern = Engine3D.FrameManager.Ins.SelectedShape3D.refPattern3D;
            // Counts the pixels of one colour, 3 by default, over the whole texture.
            int Count(Engine3D.TextureData t, int color = 3) => Enumerable.Range(0, t.w * t.h).Count(i => t.GetPixel(i % t.w, i / t.w) == color);
            int before = Count(pattern.tex);
            // The pointer over the grid's second row: colour 3, the fill tool, a press, Apply.
            Type("click texToggle", "mouse 670 540", "click colorButtons3", "click OnToolChanged1", "click grid", "click OnApplyClick");
            int filled = Count(pattern.tex);
            // A redraw destroys the texture it replaces.
            var shown = UnityEngine.Object.FindObjectOfType<TexEditorController>().img.sprite.texture;
            Type("click grid");
            // Unity's == reports a destroyed object as null, which Assert.Null would not see.
            Assert.True(shown == null);
            Assert.True(filled > before + 1);
            // The replace tool turns every pixel of the pressed colour into the replacement colour, not the pen's.
            Type("click OnNewColorClick2", "click OnToolChanged2", "click grid", "click OnApplyClick");
            // Every colour 3 pixel became colour 2, so colour 3 counts none and colour 2 counts
            // the former fill.
            Assert.Equal(0, Count(pattern.tex));
            Assert.Equal(filled, Count(pattern.tex, 2));
        }
    }
}
