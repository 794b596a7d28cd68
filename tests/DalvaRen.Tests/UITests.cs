/*
 * Each test builds the desktop scene in ROM mode inside its own temporary data folder, drives the
 * player loop one frame at a time with scripted input lines, and checks what the UI and settings
 * end up holding. The constructor points DALVAREN_DATA at that folder, resets the loop host,
 * builds the scene and runs 40 idle frames. Dispose quits with Ctrl+X, resets the host again and
 * deletes the folder. Frames feeds input lines to the loop, and Until polls a condition between
 * idle frames. The xUnit "Player" collection keeps these tests from running in parallel with
 * others in that collection.
 */
using System;
using System.IO;
using System.Linq;
using DalvaRen.Engine3D;
using DalvaRen.UI;
using Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>
    /// The desktop front end as the player builds it (Scene.Build), driven by the input stand-in's lines.
    /// </summary>
    [Collection("Player")]
    public class UITests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets a fresh folder under the
        /// system temp path.
        /// </summary>
        readonly string data = Path.Combine(Path.GetTempPath(), "dalvaren-ui-" + Guid.NewGuid().ToString("N"));

        public UITests()
        {
            Directory.CreateDirectory(data);
            // This is set before Scene.Build, so anything the build reads from this variable
            // points at the temporary folder.
            Environment.SetEnvironmentVariable("DALVAREN_DATA", data);
            PlayerLoopHost.Reset();
            // Every RunFrame then advances time by a fixed 1/60 s.
            PlayerLoopHost.frameStep = 1 / 60f;
            TestSettings.DropListeners();
            Scene.Build(Mode.Rom);
            // Forty frames with no input run before any test body starts.
            Frames("", 40);
        }

        public void Dispose()
        {
            // Quitting comes before Reset, while the engine still exists. The recursive delete
            // also removes subfolders such as "roms/more".
            Quit();
            PlayerLoopHost.Reset();
            Directory.Delete(data, true);
        }

        static void Frames(string line, int count = 1)
        {
            for (int i = 0; i < count; i++)
            {
                // A new reader is made each frame, holding the line plus a newline, so an empty
                // line means a frame with no input.
                Input.reader = new StringReader(line + "\n");
                PlayerLoopHost.RunFrame();
            }
        }

        static bool Until(Func<bool> done)
        {
            // This tries at most 1000 frames with a 2 ms sleep between them. The final call to
            // done is returned, so the caller's Assert fails on timeout instead of hanging.
            for (int i = 0; i < 1000 && !done(); i++)
            {
                Frames("");
                System.Threading.Thread.Sleep(2);
            }
            return done();
        }

        /// <summary>Ctrl+X: the engine quits, settings are saved.</summary>
        static void Quit()
        {
            // This does nothing when there is no engine or it is already quitting, so Dispose
            // after a test's own Quit does not quit twice.
            if (Engine.Ins == null || Engine.Ins.quitting) return;
            Frames("LeftControl X");
            Assert.True(Until(() => PlayerLoopHost.quitting));
        }

        /// <summary>An NROM program that shows tile 1 (solid) over the whole background.</summary>
        static byte[] Rom()
        {
            // The buffer is a 16-byte header followed by a 16384-byte block and an 8192-byte
            // block.
            var d = new byte[16 + 16384 + 8192];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, 1 }.CopyTo(d, 0);
            var code = new byte[]
            {
                0xAD, 0x02, 0x20,             // LDA $2002
                0xA9, 0x3F, 0x8D, 0x06, 0x20, // palette address
                0xA9, 0x00, 0x8D, 0x06, 0x20,
                0xA9, 0x0F, 0x8D, 0x07, 0x20, 0xA9, 0x16, 0x8D, 0x07, 0x20, // black, red
                0xA9, 0x20, 0x8D, 0x06, 0x20, 0xA9, 0x00, 0x8D, 0x06, 0x20, // nametable $2000
                0xA9, 0x01, 0xA2, 0x00, 0xA0, 0x04,                         // 4 x 256 bytes of tile 1
                0x8D, 0x07, 0x20, 0xE8, 0xD0, 0xFA, 0x88, 0xD0, 0xF7,
                0xA9, 0x00, 0x8D, 0x05, 0x20, 0x8D, 0x05, 0x20,             // scroll 0, 0
                0xA9, 0x80, 0x8D, 0x00, 0x20, 0xA9, 0x0A, 0x8D, 0x01, 0x20, // NMI on, background on
                0x4C, 0x42, 0xE0,
            };
            // The code starts 8192 bytes into the first block.
            code.CopyTo(d, 16 + 8192);
            d[16 + 8192 + 0x100] = 0x40;
            // These six bytes fill the last six bytes of the first block.
            new byte[] { 0x00, 0xE1, 0x00, 0xE0, 0x00, 0xE1 }.CopyTo(d, 16 + 16384 - 6);
            // Eight bytes of 0xFF are set, starting 16 bytes into the second block.
            for (int i = 0; i < 8; i++) d[16 + 16384 + 16 + i] = 0xFF;
            return d;
        }

        [Fact]
        public void LoadRomBrowserListsAFolderAndOpensTheGame()
        {
            var roms = Path.Combine(data, "roms");
            Directory.CreateDirectory(Path.Combine(roms, "more"));
            File.WriteAllBytes(Path.Combine(roms, "t.nes"), Rom());
            File.WriteAllText(Path.Combine(roms, "notes.txt"), "");
            var browser = UIController.Ins.fileBrowser;
            UIController.Ins.LoadRomButtonClick();
            Assert.True(browser.transform.parent.gameObject.activeSelf);
            browser.GotoDirectory(roms);
            // Only the subfolder and the .nes file are listed, in this order; notes.txt is left
            // out.
            Assert.Equal(new[] { "more", "t.nes" }, browser.fileView.Items.Select(i => i.name));
            // The first click on the file leaves the browser open; a second click on the same
            // entry opens the game and hides the browser.
            Frames("click t.nes");
            Assert.True(browser.transform.parent.gameObject.activeSelf);
            Frames("click t.nes");
            Assert.False(browser.transform.parent.gameObject.activeSelf);
            // The test waits until the loaded game has run more than 10 frames.
            Assert.True(Until(() => Engine.Ins.RomName == "t.nes" && Engine.Ins.frameCounter > 10));
        }

        [Fact]
        public void SettingsPanelControlsReachSettingCfg()
        {
            var s = SettingManager.Ins;
            Assert.Equal(s.VSync, QualitySettings.vSyncCount); // the stored VSync is applied at start
            bool bg = s.SameBgPalette;
            float volume = s.Volume;
            // The frame rate field is shown while VSync is off; a typed text that is not a number is ignored.
            // KeypadEnter ends an edit (Return is also the pad's Start, which closes the menu).
            foreach (var line in new[] { "click sameBgPalette", "click framerate", "type 75", "KeypadEnter", "click framerate", "type fast", "KeypadEnter",
                "click tolerance", "type -3", "KeypadEnter", "click vSync", "click Item 1: 1", "click movieMode", "click Item 2: RECORDING", "click volume", "Left" })
            {
                // An idle frame follows each line so the UI handles one input before the next. In
                // the expected outcome, 75 is kept and "fast" is ignored, -3 reads back as 3,
                // "Item 1: 1" picks VSync 1, and Left lowers the volume.
                Frames(line);
                Frames("");
            }
            Assert.Equal(SettingManager.MovieModeT.RECORDING, s.MovieMode);
            s.MovieMode = SettingManager.MovieModeT.NONE; // not in setting.cfg: the next scene would keep it
            Assert.True(s.Volume < volume);
            volume = s.Volume;
            Quit();
            // Read back with no scene listening, as at the next start.
            TestSettings.DropListeners();
            s.SameBgPalette = bg;
            // Zeroing these values means only Load can bring back the saved ones.
            s.FrameRate = s.SpriteTolerance = s.VSync = 0;
            s.Volume = 1;
            s.Load();
            // For example, if SameBgPalette started false, the file must hold true, 75, 3, 1 and
            // the lowered volume.
            Assert.Equal((!bg, 75, 3, 1, volume), (s.SameBgPalette, s.FrameRate, s.SpriteTolerance, s.VSync, s.Volume));
        }

        [Fact]
        public void InputPanelLeavesTheFocusOnTheTypeDropdown()
        {
            UIController.Ins.menuPanel.SelectTab("Input");
            var type = UnityEngine.Object.FindObjectOfType<InputController>().type;
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(type.gameObject);
            // Two frames run so that any focus move made by the Input panel would show up.
            Frames("", 2);
            Assert.Same(type.gameObject, UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
        }

        [Fact]
        public void DropboxOpensOnceAndNotWhileNotInteractable()
        {
            var drop = new GameObject("drop", typeof(RectTransform)).AddComponent<Dropbox>();
            drop.transform.SetParent(UIController.Ins.transform, false);
            drop.AddOptions(new System.Collections.Generic.List<string> { "a", "b" });
            drop.interactable = false;
            // A click while not interactable must not open the list.
            drop.OnPointerClick(null);
            drop.interactable = true;
            drop.OnSubmit(null);
            // Two submits must leave a single list, found by name under the controller.
            drop.OnSubmit(null);
            Assert.NotNull(UIController.Ins.transform.Find("Dropdown List/Item 1: b"));
        }

        [Fact]
        public void ConsoleRunsATypedLine()
        {
            UIController.Ins.menuPanel.SelectTab("Scripting");
            var fields = UnityEngine.Object.FindObjectOfType<ScriptingController>().GetComponentsInChildren<TMP_InputField>(true);
            TMP_InputField input = fields.First(f => f.name == "input"), view = fields.First(f => f.name == "view");
            UnityEngine.EventSystems.EventSystem.current.SetSelectedGameObject(input.gameObject);
            // The input has focus, so the typed text goes into it and Return runs it; 6 * 7 prints
            // 42 into the view.
            Frames("type print(6 * 7)");
            Frames("Return");
            Assert.True(Until(() => view.text.Contains("42")));
            // A line that has been run clears the input field.
            Assert.Equal("", input.text);
        }

        [Fact]
        public void EditorApplyChangesTheSelectedShape()
        {
            var rom = Path.Combine(data, "t.nes");
            File.WriteAllBytes(rom, Rom());
            Emulator.Ins.Open(rom);
            TileObject tile = null;
            // The assignment inside the lambda keeps the first tile that has a 3D shape.
            Assert.True(Until(() => (tile = UnityEngine.Object.FindObjectsOfType<TileObject>().FirstOrDefault(t => t.shape3D != null)) != null));
            // Paused first, as the editor is used: the frames stop changing the shown shapes.
            Emulator.Ins.Pause();
            Assert.True(Until(() => Emulator.Ins.engine.IsPaused));
            Frames("");
            // The tile is looked up again after pausing plus one frame, so it is one shown while
            // paused.
            tile = UnityEngine.Object.FindObjectsOfType<TileObject>().First(t => t.shape3D != null);
            var editor = UnityEngine.Object.FindObjectOfType<EditorController>(true);
            // Shape3D mode is set before the click, so clicking the tile selects its shape.
            editor.OnModeChange((int)SelectionMode.Shape3D);
            UIController.Ins.ClickOnTile(tile);
            var shape = FrameManager.Ins.SelectedShape3D;
            Assert.Same(tile.shape3D, shape);
            Assert.Equal(shape.sizeZ.ToString(), editor.depth.text);
            // If sizeZ is 2, the test types 5. Apply must write that value to the shape's
            // refPattern3D.
            var want = shape.sizeZ + 3;
            editor.depth.text = want.ToString();
            Frames("click OnApplyClick");
            Assert.Equal(want, shape.refPattern3D.sizeZ);
        }
    }
}
