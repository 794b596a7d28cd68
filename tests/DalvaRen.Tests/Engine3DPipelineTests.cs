/*
 * Runs the 3D engine from tile lists and from an emulated core, and checks how tiles become
 * shapes, patterns and meshes over frames and through saved profiles. Render feeds the shared
 * tiles array through RenderVideoCallback and takes the frame it built from FrameManager.
 * Process(float.MaxValue) then completes the pending mesh work whose share PatternManager.Progress
 * reports. The constructor and Dispose reset Engine3D so patterns do not carry between tests, and
 * the tests that change the tiles array or the render mode set them back.
 */
using System;
using System.IO;
using System.Reflection;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>
    /// Sharing the "Lua" collection keeps xUnit from running these tests in parallel with the model
    /// tests, which use the same managers.
    /// </summary>
    [Collection("Lua")]
    public class Engine3DPipelineTests : IDisposable
    {
        static readonly byte[] palette = new byte[32];

        public Engine3DPipelineTests()
        {
            TestSettings.DropListeners();
            // Crypto's instance is created, through its non-public Start, only when its Ins is
            // still null; settings are loaded only when Light shows they were not.
            if (typeof(Crypto).GetProperty("Ins", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null) == null)
            {
                var crypto = new GameObject("crypto").AddComponent<Crypto>();
                typeof(Crypto).GetMethod("Start", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(crypto, null);
            }
            if (SettingManager.Ins.Light == null) SettingManager.Ins.Load();
            Engine3D.Engine3D.Reset();
        }

        public void Dispose()
        {
            Engine3D.Engine3D.Reset();
        }

        static TileData T(long low, long high, int x, int y, bool bg)
        {
            return new TileData { low = low, high = high, x = (short)x, y = (short)y, isBg = bg };
        }

        // Two background tiles with the same bits, one sprite, and an empty tile that makes no shape.
        static readonly TileData[] tiles = { T(0xFF, 0, 0, 0, true), T(0xFF, 0, 8, 0, true), T(0x0F0F, 0x0F0F, 20, 30, false), T(0, 0, 16, 0, true) };

        static Frame Render()
        {
            // Builds a frame from all four tiles with the zeroed palette and zero for the last two
            // arguments, then takes that frame back from FrameManager.
            Engine3D.Engine3D.RenderVideoCallback(tiles, tiles.Length, palette, 0, 0);
            var frame = FrameManager.Ins.GetNewOnlineFrame();
            FrameManager.Ins.ReleaseOnlineFrame();
            return frame;
        }

        [Fact]
        public void TilesBecomeShapesAndMeshesAfterProcess()
        {
            var frame = Render();
            // The empty tile makes no shape, so four tiles give three shapes. The two background
            // tiles have the same bits and share one pattern, so there are two temporary patterns.
            Assert.Equal(3, frame.shape3DCount);
            Assert.Equal(3, frame.tile3DCount);
            Assert.Equal(2, PatternManager.tempPatterns.Count);
            Assert.Same(frame.shapes3D[0].refPattern3D, frame.shapes3D[1].refPattern3D);
            // Meshes are not finished by the callback; Process with the largest float completes
            // them and takes Progress to 1.
            Assert.True(PatternManager.Progress < 1f);
            Engine3D.Engine3D.Process(float.MaxValue);
            Assert.Equal(1f, PatternManager.Progress);
            foreach (var s in frame.shapes3D) Assert.True(s.refPattern3D.MeshReady);
            var next = Render();
            // The second render makes a new frame but finds the sprite's pattern by its bits, so
            // the pattern count stays at two.
            Assert.NotSame(frame, next);
            Assert.Same(frame.shapes3D[2].refPattern3D, next.shapes3D[2].refPattern3D);
            Assert.Equal(2, PatternManager.tempPatterns.Count);
        }

        // NROM program: waits two vblanks, sets two palette entries, puts tile 1 at columns 3 and 4 of row 2, shows the background.
        static readonly byte[] program =
        {
            0x78, 0xA9, 0x00, 0x8D, 0x00, 0x20, 0x8D, 0x01, 0x20, 0x2C, 0x02, 0x20, 0x10, 0xFB, 0x2C, 0x02, 0x20, 0x10, 0xFB,
            0xA9, 0x3F, 0x8D, 0x06, 0x20, 0xA9, 0x00, 0x8D, 0x06, 0x20, 0xA9, 0x0F, 0x8D, 0x07, 0x20, 0xA9, 0x30, 0x8D, 0x07, 0x20,
            0xA9, 0x20, 0x8D, 0x06, 0x20, 0xA9, 0x43, 0x8D, 0x06, 0x20, 0xA9, 0x01, 0x8D, 0x07, 0x20, 0x8D, 0x07, 0x20,
            0xA9, 0x00, 0x8D, 0x00, 0x20, 0x8D, 0x05, 0x20, 0x8D, 0x05, 0x20, 0xA9, 0x0A, 0x8D, 0x01, 0x20, 0x4C, 0x49, 0xC0
        };

        [Fact]
        public void CoreFramesBecomeShapesOfOnePattern()
        {
            // The image is a 16-byte header followed by blocks of 0x4000 and 0x2000 bytes; the
            // program goes at the start of the first block.
            var rom = new byte[16 + 0x4000 + 0x2000];
            new byte[] { 0x4E, 0x45, 0x53, 0x1A, 1, 1 }.CopyTo(rom, 0);
            program.CopyTo(rom, 16);
            rom[16 + 0x3FFC] = 0x00;
            rom[16 + 0x3FFD] = 0xC0;
            for (int i = 0; i < 8; i++) rom[16 + 0x4000 + 16 + i] = 0x81;
            var core = new DefaultCore.Core();
            core.Init();
            core.SetRenderVideoCallback(Engine3D.Engine3D.RenderVideoCallback);
            core.SetInputStateCallback(i => 0);
            core.SetMousePosCallback((ref int x, ref int y) => { });
            TVType region;
            Assert.True(core.LoadRom(rom, "t.nes", out region));
            core.Reset();
            // Six frames give the program time to pass its two waits and draw.
            for (int i = 0; i < 6; i++) core.RunFrame();
            var frame = FrameManager.Ins.GetNewOnlineFrame();
            Assert.Equal(2, frame.shape3DCount);
            // Columns 3 and 4 of row 2, at 8 pixels a tile, give x 24 and 32 and y 16.
            Assert.Equal(new[] { 24, 32 }, new[] { frame.shapes[0].tiles[0].x, frame.shapes[1].tiles[0].x });
            Assert.Equal(16, frame.shapes[0].tiles[0].y);
            // Both cells hold tile 1, so their shapes share one pattern.
            Assert.Same(frame.shapes3D[0].refPattern3D, frame.shapes3D[1].refPattern3D);
            Assert.Equal(0x30, frame.colorPalette[1]);
            Engine3D.Engine3D.Process(float.MaxValue);
            Assert.True(frame.shapes3D[0].MeshReady);
            core.CloseRom();
        }

        [Fact]
        public void EditorPatternGroupsItsTilesAndRenderModeRebuilds()
        {
            var frame = Render();
            var shape = Shape.Get();
            shape.Init(frame.tileGrid, true);
            shape.AddTile(frame.shapes[0].tiles[0]);
            shape.AddTile(frame.shapes[1].tiles[0]);
            // Grouping the first two shapes' tiles and binding a new pattern to them makes the
            // engine treat them as one; the temporary shape is released right after.
            shape.CreateAndBindNewPattern(true, false);
            shape.Release();
            var next = Render();
            // The next render joins the two background tiles into one shape of two tiles bound to
            // the stored pattern, so only it and the sprite remain.
            Assert.Equal(2, next.shape3DCount);
            Assert.Equal(2, next.shapes[0].tiles.Count);
            Assert.Same(PatternManager.patterns[0], next.shapes3D[0].pattern);
            Engine3D.Engine3D.Process(float.MaxValue);
            SettingManager.Ins.RenderMode = RenderAlgo.MARCHING;
            // ChangeRenderMode queues the meshes again, so Progress drops below 1 until Process
            // rebuilds them under MARCHING.
            PatternManager.ChangeRenderMode();
            Assert.True(PatternManager.Progress < 1f);
            Engine3D.Engine3D.Process(float.MaxValue);
            Assert.Equal(1f, PatternManager.Progress);
            Assert.Equal(RenderAlgo.MARCHING, next.shapes3D[1].Mode);
            // RenderMode lives in the shared settings; putting GREEDY back keeps the following
            // tests on it.
            SettingManager.Ins.RenderMode = RenderAlgo.GREEDY;
        }

        [Fact]
        public void TrackersFollowAMovingSprite()
        {
            // follow is a tracker of its own; FrameManager's tracker is the one whose events the
            // test listens to.
            var follow = new Tracker(true);
            var frame = Render();
            follow.Start(frame.shapes[2]);
            FrameManager.Ins.tracker.Start(frame.shapes[2]);
            Pattern tracked = null;
            int raised = 0;
            Action onTracked = () => raised++;
            Action<Pattern> onPattern = p => tracked = p;
            FrameManager.Ins.tracker.onNewPatternTracked += onPattern;
            FrameManager.Ins.onNewPatternTracked += onTracked;
            // The sprite moves and changes its bits: the follower takes it, the editor makes a pattern of it.
            tiles[2] = T(0x3C3C, 0, 23, 31, false);
            // tiles is static and shared with the other tests, so finally restores the sprite,
            // unhooks both handlers and stops the tracker even when an assert fails.
            try
            {
                var next = Render();
                // Track finds the sprite in the new frame although it moved from (20, 30) to (23,
                // 31) and its bits changed.
                Assert.Same(next.shapes[2], follow.Track(next));
                Assert.NotNull(tracked);
                Assert.Equal(1, raised);
                // The pattern raised by the editor's tracker holds the sprite's new bits.
                Assert.Equal(tiles[2].low, tracked.raws[0].low);
            }
            finally
            {
                tiles[2] = T(0x0F0F, 0x0F0F, 20, 30, false);
                FrameManager.Ins.onNewPatternTracked -= onTracked;
                FrameManager.Ins.tracker.onNewPatternTracked -= onPattern;
                FrameManager.Ins.tracker.Stop();
            }
        }

        [Fact]
        public void Save3DNThenLoad3DNGivesBackPatternsAndEdits()
        {
            // A fresh temporary root is set as AppPath through reflection, so the profile is
            // written to root/3dn under the name from RomName.
            var root = Path.Combine(Path.GetTempPath(), "e3d-" + Guid.NewGuid().ToString("N"));
            typeof(Info).GetProperty(nameof(Info.AppPath)).SetValue(null, root);
            Info.RomName = "game.nes";
            var frame = Render();
            // This edit has to survive the save and load.
            frame.shapes3D[2].refPattern3D.sizeZ = 5;
            Engine3D.Engine3D.Save3DN();
            var id = Engine3D.Engine3D.Profile.Id;
            var meta = new MetaProfile();
            using (var fs = File.OpenRead(Path.Combine(root, "3dn", "game.3dn")))
                ProtoBuf.Meta.TypeModel.Create().Deserialize(fs, meta, typeof(MetaProfile));
            Assert.Equal(id, meta.Id);
            // Reset clears the temporary patterns, so the two seen after Load3DN come from the
            // file.
            Engine3D.Engine3D.Reset();
            Assert.Empty(PatternManager.tempPatterns);
            Engine3D.Engine3D.Load3DN();
            Assert.Equal(id, Engine3D.Engine3D.Profile.Id);
            Assert.Equal(2, PatternManager.tempPatterns.Count);
            Engine3D.Engine3D.Process(float.MaxValue);
            Assert.Equal(1f, PatternManager.Progress);
            // Rendering after the load finds the loaded patterns instead of adding new ones, and
            // the sprite keeps sizeZ 5.
            var again = Render();
            Assert.Equal(2, PatternManager.tempPatterns.Count);
            Assert.Equal(5, again.shapes3D[2].refPattern3D.sizeZ);
            Directory.Delete(root, true);
        }

        [Fact]
        public void Format1ScriptSectionIsReadAndSized()
        {
            // Layout from offset 7: an int count of 2, two floats, then one trailing byte.
            // LoadState returns 12, the 4 count bytes plus 2 * 4 float bytes, leaves the last byte
            // unread and puts the floats in ScriptManager.Data.
            var ms = new MemoryStream();
            var w = new BinaryWriter(ms);
            w.Write(new byte[7]);
            w.Write(2);
            w.Write(1.5f);
            w.Write(-2f);
            w.Write((byte)9);
            Assert.Equal(12, Engine3D.Engine3D.LoadState(ms.ToArray(), 7));
            Assert.Equal(new[] { 1.5f, -2f }, ScriptManager.Ins.Data);
            // Starting at the end of the data reads nothing and returns 0.
            Assert.Equal(0, Engine3D.Engine3D.LoadState(ms.ToArray(), ms.Length));
        }

        [Fact]
        public void DeepCopyFillsTheExistingSettings()
        {
            var from = new SettingManager();
            from.Load();
            from.Light.Color = Color.red;
            from.Light.Direction = new Vector3(1, 2, 3);
            from.RenderMode = RenderAlgo.MARCHING;
            var to = new SettingManager();
            to.Load();
            // DeepCopy writes into to's existing objects: Light and RenderMode take from's values,
            // and SavedPattern3D ends with five entries.
            ProtobufHelper.DeepCopy(from, to);
            Assert.Equal(Color.red, to.Light.Color);
            Assert.Equal(new Vector3(1, 2, 3), to.Light.Direction);
            Assert.Equal(RenderAlgo.MARCHING, to.RenderMode);
            Assert.Equal(5, to.SavedPattern3D.Count);
        }
    }
}
