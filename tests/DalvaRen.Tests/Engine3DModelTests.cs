/*
 * Builds meshes, shapes, textures and atlas slots for the 3D renderer from hand-made data and
 * checks their geometry and layout. MakeTile packs the Art rows into a tile's two bit planes. The
 * mesh test runs that tile through Tile, Shape and Pattern under each render mode, then checks
 * with Inside that the mesh is closed and covers exactly the solid pixels. RenderMode is set on
 * the shared SettingManager before PrepareMesh, and the built pattern reports that mode back. The
 * other tests place two tiles in one shape, convert and copy texture data, and fill a two-slice
 * atlas.
 */
using System;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using UnityEngine;
using Xunit;

namespace DalvaRen.Tests
{
    /// <summary>
    /// Sharing the "Lua" collection keeps xUnit from running these tests in parallel with the other
    /// classes in it, which use the same global managers.
    /// </summary>
    [Collection("Lua")]
    public class Engine3DModelTests
    {
        // Rows top to bottom, colour numbers: a ring with a hole, a diagonal (saddle) and three colours.
        static readonly string[] Art =
        {
            "01111000",
            "12002100",
            "12002100",
            "01111000",
            "00000030",
            "00000303",
            "30000030",
            "03000000",
        };

        static TileData MakeTile()
        {
            var d = new TileData { x = 16, y = 32, isBg = true };
            for (int y = 0; y < 8; y++)
                for (int x = 0; x < 8; x++)
                {
                    // Pixel (x, y) goes to bit y*8 + 7 - x, so each row fills one byte with its
                    // leftmost pixel in the highest bit; the colour's low bit goes to low and its
                    // high bit to high. Example: row 1 column 1 is '2', bit 8 + 6 = 14, so only
                    // high gets bit 14, while a '3' sets that bit in both.
                    int c = Art[y][x] - '0', bit = (y << 3) | (7 - x);
                    d.low |= (long)(c & 1) << bit;
                    d.high |= (long)(c >> 1) << bit;
                }
            return d;
        }

        [Theory]
        [InlineData(RenderAlgo.GREEDY)]
        [InlineData(RenderAlgo.MARCHING)]
        [InlineData(RenderAlgo.GREEDY_MULTICOLOR)]
        public void TileMeshIsClosedAndCoversSolidPixels(RenderAlgo algo)
        {
            var d = MakeTile();
            var tile = new Tile();
            tile.Init(ref d, 0);
            var shape = Shape.Get();
            shape.Init(new TileGrid(), true);
            shape.AddTile(tile);
            var pattern = new Pattern(shape);
            SettingManager.Ins.RenderMode = algo;
            Assert.Equal(1, pattern.PrepareMesh());
            var p3D = pattern[0];
            Assert.True(p3D.MeshReady);
            Assert.Equal(algo, p3D.Mode);
            var mesh = p3D.Get3D(tile).mesh;
            var v = mesh.vertices;
            var t = mesh.triangles;
            // Marching meshes are spread by (size + 1) / size, which the renderer shrinks back.
            if (algo == RenderAlgo.MARCHING)
                for (int i = 0; i < v.Length; i++) v[i] = Vector3.Scale(v[i], new Vector3(8 / 9f, 8 / 9f, 8 / 9f));
            Assert.NotEmpty(t);

            // Closed: every directed edge is matched by the reverse one.
            var edges = new Dictionary<(Vector3, Vector3), int>();
            for (int i = 0; i < t.Length; i += 3)
                for (int k = 0; k < 3; k++)
                {
                    // Edges are keyed by vertex positions, not indices, so triangles that repeat a
                    // vertex position under another index still pair up.
                    var key = (v[t[i + k]], v[t[i + (k + 1) % 3]]);
                    edges[key] = edges.GetValueOrDefault(key) + 1;
                }
            // The counts must match, not just exist, so an edge used twice one way and once back
            // still fails.
            foreach (var e in edges)
                Assert.Equal(e.Value, edges.GetValueOrDefault((e.Key.Item2, e.Key.Item1)));

            // Coverage: a pixel centre is under a front triangle exactly when the pixel is solid.
            foreach (var p in v)
                Assert.True(p.x >= 0 && p.x <= 8.0001f && p.y >= 0 && p.y <= 8.0001f && p.z >= 0 && p.z <= p3D.sizeZ + 0.0001f);
            for (int py = 0; py < 8; py++)
                for (int px = 0; px < 8; px++)
                {
                    // Art row 0 is the top but mesh y grows upward, so row py is centred at y = 7
                    // - py + 0.5; row 0 gives 7.5 and row 7 gives 0.5.
                    var c = new Vector2(px + 0.5f, 7 - py + 0.5f);
                    bool covered = false;
                    // Only triangles lying wholly at z = 0 count as the front face; side and back
                    // faces are left out of the coverage test.
                    for (int i = 0; i < t.Length && !covered; i += 3)
                        covered = v[t[i]].z == 0 && v[t[i + 1]].z == 0 && v[t[i + 2]].z == 0 && Inside(c, v[t[i]], v[t[i + 1]], v[t[i + 2]]);
                    Assert.True(covered == (Art[py][px] != '0'), $"pixel {px},{py}");
                }
            // This tile belongs to no other shape, so releasing the shape leaves it with none.
            shape.Release();
            Assert.Null(tile.shape);
        }

        [Fact]
        public void ShapePlacesTilesYUpAndGivesBorrowedTilesBack()
        {
            var d = MakeTile();
            var a = new Tile();
            a.Init(ref d, 0);
            // Tile b has the same bits, 8 to the right of and 8 below a, and index 1.
            d.x = 24;
            d.y = 40;
            var b = new Tile();
            b.Init(ref d, 1);
            // b first belongs to frameShape; adding it to a second shape borrows it, and that
            // shape's Release has to hand it back.
            var frameShape = Shape.Get();
            frameShape.Init(new TileGrid(), true);
            frameShape.AddTile(b);
            var shape = Shape.Get();
            shape.Init(null, true);
            shape.AddTile(a);
            shape.AddTile(b);
            shape.shape3D.offset.content = new Vector3(1, 2, 0);
            var pattern = new Pattern(shape);
            // b lies 8 right of and 8 below a, which gives its offset (8, 8) in the pattern.
            Assert.Equal(new Utils.IntVector2(8, 8), pattern.offsets[1]);
            shape.Bind(pattern);
            var p3D = shape[0];
            Assert.Same(pattern[0], p3D.refPattern3D);
            Assert.Equal(new Vector2(16, 192), (Vector2)p3D.BL);
            Assert.Equal(new Vector3(16, 16, 8), p3D.size);
            // Positions are y up: b is BL plus 8 in x plus the offset (1, 2), giving (25, 194); a
            // is 8 higher in y and 0 in x, giving (17, 202), because it is higher on screen.
            Assert.Equal(new Vector2(25, 194), (Vector2)p3D.GetTilePos(b));
            Assert.Equal(new Vector2(17, 202), (Vector2)p3D.GetTilePos(a));
            Assert.Equal(p3D.BL + new Vector3(1, 2, 0) + Vector3.Scale(p3D.pivot, p3D.size), p3D.Pos);
            // The tiles' block origins in the pattern texture follow the same layout.
            Assert.Equal((new Utils.IntVector2(0, 8), new Utils.IntVector2(8, 0)), (pattern.TexOrigin(0), pattern.TexOrigin(1)));
            shape.Release();
            // b returns to frameShape at index 0, its place there, while a, which had no other
            // shape, is left with none.
            Assert.Same(frameShape, b.shape);
            Assert.Equal(0, b.index);
            Assert.Null(a.shape);
            frameShape.Release();
        }

        /// <summary>
        /// Point-in-triangle test in x and y that accepts either winding: Side is the cross product
        /// of edge u to w with u to p, and p is inside when all three signs agree. The 1e-4 margin
        /// counts points on an edge as inside.
        /// </summary>
        static bool Inside(Vector2 p, Vector3 a, Vector3 b, Vector3 c)
        {
            float Side(Vector3 u, Vector3 w) => (w.x - u.x) * (p.y - u.y) - (w.y - u.y) * (p.x - u.x);
            float s1 = Side(a, b), s2 = Side(b, c), s3 = Side(c, a);
            const float e = 1e-4f;
            return (s1 >= -e && s2 >= -e && s3 >= -e) || (s1 <= e && s2 <= e && s3 <= e);
        }

        [Fact]
        public void TextureDataConvertsToDirectAndCopiesOnlySameFormat()
        {
            var pal = new byte[32];
            pal[5] = 0x16;
            PaletteManager.GetTexture(pal);
            var tex = new TextureData(4, 2);
            tex.SetPixel(1, 1, 1);
            var copy = TextureData.CreateBig();
            // A fresh big texture differs from tex, so copying is refused until CloneFrom makes it
            // match.
            Assert.False(tex.CanCopyFrom(copy));
            copy.CloneFrom(tex);
            Assert.True(tex.CanCopyFrom(copy));

            // After conversion, pixel (0, 0), still colour 0, reads 0, and pixel (1, 1) holds a
            // packed colour that Int2Color unpacks; tex then no longer matches the indexed copy in
            // either direction.
            tex.ToDirectFormat(1);
            Assert.Equal(ColorFormat.Direct, tex.format);
            Assert.Equal(0, tex.GetPixel(0, 0));
            var c = TextureData.Int2Color(tex.GetPixel(1, 1));
            Assert.Equal((0xF8, 0x38, 0x00), (c.r, c.g, c.b));
            Assert.False(tex.CanCopyFrom(copy));
            Assert.False(copy.CanCopyFrom(tex));

            // A block reaching past either texture copies only what lies inside both.
            var dst = new TextureData(4, 2, ColorFormat.Direct);
            // The 4 by 3 block from tex's origin lands at x 2 in dst: tex pixel (1, 1) appears at
            // (3, 1), the columns past x 3 and the row past y 1 are dropped, and dst column 1
            // keeps 0.
            dst.SetRect(tex, 2, 0, 0, 0, 4, 3);
            Assert.Equal(tex.GetPixel(1, 1), dst.GetPixel(3, 1));
            Assert.Equal(0, dst.GetPixel(1, 1));
        }

        [Fact]
        public void AtlasPacksSlotsAndStartsOverWhenFull()
        {
            // Two slices of 64 by 64. a fills a 40 by 30 corner; b, 30 wide, cannot sit right of
            // it since 40 + 30 > 64, so it starts a shelf at y 30, offset 30/64 in slice 0.
            var atlas = new Atlas(64, 2);
            atlas.Init(true);
            var a = new TextureData(40, 30);
            a.SetPixel(2, 3, 3);
            var b = new TextureData(30, 20);
            var s1 = atlas.Register(a);
            var s2 = atlas.Register(b);
            Assert.Equal((0, Vector2.zero), (s1.slice, s1.offset));
            // No room right of a: b opens the shelf above it.
            Assert.Equal((0, new Vector2(0, 30f / 64)), (s2.slice, s2.offset));
            Assert.Equal(new Vector2(30f / 64, 20f / 64), s2.texSize);
            // Registering the same texture again returns its existing slot.
            Assert.Same(s1, atlas.Register(a));
            // Row 3, column 2 of slice 0 is index 3 * 64 + 2; colour 3 is stored in red as 3/255,
            // so scaling back gives 3 within 1.
            Assert.Equal(3, atlas.GetRawSlice(0)[3 * 64 + 2].r * 255, 1);

            // A full 64 by 64 block no longer fits slice 0, used down to y 50, so it takes slice
            // 1; the next finds both slices used and starts over at slice 0's origin, forgetting
            // earlier slots, so a gets a new one.
            var s3 = atlas.Register(new TextureData(64, 64));
            Assert.Equal(1, s3.slice);
            var s4 = atlas.Register(new TextureData(64, 64));
            Assert.Equal((0, Vector2.zero), (s4.slice, s4.offset));
            Assert.NotSame(s1, atlas.Register(a));
            // A texture wider than a slice cannot be placed at all.
            Assert.Throws<ArgumentException>(() => atlas.Register(new TextureData(65, 1)));
        }
    }
}
