/*
 * Exports the currently rendered 3D frame as a Wavefront OBJ model, with an MTL material file and
 * PNG textures, into a fresh numbered folder. Export does this as a coroutine that spreads the
 * work over several frames, and ExportInBg does it as a background task. Either one pins a frame
 * and first scans every shape to decide, per texture and palette, whether it goes into a shared
 * export atlas or its own PNG; it then writes one material and one group of tile meshes per
 * enabled shape, then the backdrop. All state lives in static builders, dictionaries and remap
 * arrays shared by both entry points, so Init must run first and the running flag admits one
 * export at a time. Positions, normals and UVs are deduplicated across the whole file, and faces
 * refer to them by negative, relative indices.
 */
using System.Collections;
using System.Collections.Generic;
using System.IO;
using UnityEngine;
using System.Text;
using System.Threading;
using System;
using UnityThreading;
using UnityEngine.Rendering;
using DalvaRen.Utils;

namespace DalvaRen.Engine3D
{
    public static class FrameExporter
    {

        /// <summary>
        /// One exported texture: a texture plus the palette it is drawn with, its running index,
        /// its PNG base name and, when packed, its slot in the export atlas. Used as both key and
        /// value in texDict.
        /// </summary>
        private class TextureWrapper
        {
            public TextureData tex;
            public int palIndex;
            public int index;
            public string texName;
            /// <summary>
            /// True when the texture lives in the export atlas; ScanMaterial may later clear it but
            /// never sets it again.
            /// </summary>
            public bool packed;
            public Atlas.Slot slot;

            /// <summary>
            /// Two wrappers match when they hold the same texture and either share a palette or the
            /// texture is in Direct format, where the palette plays no part. So one Direct texture
            /// used with palettes 2 and 5 yields a single wrapper.
            /// </summary>
            public bool Equals(TextureWrapper x)
            {
                if (tex == x.tex)
                {
                    if (palIndex == x.palIndex || tex.format == ColorFormat.Direct)
                        return true;
                }
                return false;
            }

            /// <summary>
            /// Builds the map_Kd line of the material. It reads the static texWrap, not this
            /// instance's fields, so it describes this wrapper when called as texWrap.TexConfig(),
            /// as ExportMaterial does. A packed texture points at its atlas slice file and shifts
            /// its origin with the -o option by the slot offset; an unpacked one names its own PNG.
            /// </summary>
            public string TexConfig()
            {
                if (!packed)
                {
                    return string.Format("map_Kd  {0}.png", texWrap.texName);
                }
                else
                {
                    return string.Format("map_Kd -o {1} {2} atlas{0}.png", texWrap.slot.slice.ToString(),
                        texWrap.slot.offset.x, texWrap.slot.offset.y);
                }
            }

            public override bool Equals(object obj)
            {
                TextureWrapper other = obj as TextureWrapper;
                if (other != null)
                {
                    return Equals(other);
                }
                return false;
            }

            /// <summary>
            /// Hashes only the texture, so entries differing in palette share a bucket and Equals
            /// separates them. Equal wrappers always have the same texture, which keeps the hash
            /// consistent with Equals.
            /// </summary>
            public override int GetHashCode()
            {
                return tex.GetHashCode();
            }
        }
        
        /// <summary>
        /// Wrapper for the shape currently being exported; it is set before ExportMaterial and
        /// ExportTile run, and both read it instead of taking it as a parameter.
        /// </summary>
        private static TextureWrapper texWrap = null;
        /// <summary>
        /// Reused lookup probe so scanning and exporting don't allocate per shape. It is mutated on
        /// each lookup, which is why ScanMaterial stores a fresh wrapper rather than this one.
        /// </summary>
        private static TextureWrapper key = new TextureWrapper();
        private static StringBuilder objBuilder = new StringBuilder( 4096 * 1024);
        private static StringBuilder mtlBuilder = new StringBuilder(512 * 1024);
        /// <summary>
        /// Global 1-based indices of every distinct normal, position and UV already written to the
        /// OBJ, keyed on exact values. Each Count also equals the number of lines of that kind
        /// written so far, which the relative face indices depend on.
        /// </summary>
        private static Dictionary<Vector3, int> normalDict = new Dictionary<Vector3, int>();
        private static Dictionary<Vector3, int> vertexDict = new Dictionary<Vector3, int>();
        private static Dictionary<Vector3, int> uvDict = new Dictionary<Vector3, int>();
        /// <summary>
        /// These arrays map each vertex, normal and UV of the mesh being written to its global
        /// index. They are overwritten per mesh, so a mesh may hold at most 65534 vertices and
        /// 32767 normals or UVs.
        /// </summary>
        private static int[] newVertexIndex = new int[short.MaxValue * 2];
        private static int[] newNormalIndex = new int[short.MaxValue];
        private static int[] newUvIndex = new int[short.MaxValue];
        private static Dictionary<TextureWrapper, TextureWrapper> texDict = new Dictionary<TextureWrapper, TextureWrapper>();

        /// <summary>
        /// Container transforms captured once per export. shapeMatrix and tileMatrix are the
        /// per-shape and per-tile results built in ExportShape and used in ExportTile.
        /// </summary>
        private static Matrix4x4 gameMatrix, uiMatrix, shapeMatrix, tileMatrix;
        /// <summary>
        /// Game container position, subtracted from each shape position before the container matrix
        /// is applied.
        /// </summary>
        private static Vector3 gamePos;
        /// <summary>
        /// Atlas slices holding at least one packed texture; only these are written out as atlas
        /// PNGs.
        /// </summary>
        private static HashSet<int> usedSlices = null;
        /// <summary>
        /// Reused texture that receives slice pixels when the atlas can't hand out a slice texture
        /// directly.
        /// </summary>
        private static Texture2D tempTex = null;
        private static Tile3D tile3D;
        private static Atlas atlas;
        /// <summary>
        /// Nonzero while an export runs. It is an int so that ExportInBg can claim it with
        /// Interlocked. Both entry points test it, so a request made during a running export is
        /// dropped silently.
        /// </summary>
        private static int running = 0;

        /// <summary>
        /// Must run before any export: it creates the export atlas and slice set that both entry
        /// points reset and use, and it clears the running flag.
        /// </summary>
        public static void Init()
        {
            atlas = new Atlas(256, 8);
            atlas.Init(true);
            usedSlices = new HashSet<int>();
            running = 0;
        }

        /// <summary>
        /// Coroutine version. It runs on the main thread and yields after a shape once more than
        /// half a frame's time has passed since the last yield. At a target of 60 frames per second
        /// that budget is 1/60/2, about 8.3 ms. The frame stays pinned across these yields until
        /// the shape loop ends.
        /// </summary>
        public static IEnumerator Export(string exportPath, string filename)
        {
            float workingTime = 1f / Application.targetFrameRate / 2;

            // A call made while another export runs does nothing, and the coroutine ends at once.
            if (running == 0)
            {
                running = 1;
                float startTime = Engine.Ins.time;
                int index = 0;
                string path = string.Empty;
                // Picks the first free folder, trying view1, then view2 and so on, so earlier
                // exports are never overwritten.
                do
                {
                    index++;
                    path = exportPath + "/view" + index.ToString();
                } while (Directory.Exists(path));

                Directory.CreateDirectory(path);
                string objPath = path + "/" + filename + ".obj";
                Debug.Log("Exporting current view to " + objPath);


                // Clears any state a previous export left behind before the first material or
                // vertex is recorded.
                objBuilder.Clear();
                mtlBuilder.Clear();
                texDict.Clear();
                atlas.Reset();
                usedSlices.Clear();
                vertexDict.Clear();
                normalDict.Clear();
                uvDict.Clear();

                // Captured once, so every shape in the export uses the same container transforms.
                gameMatrix = Video3D.Ins.GameContainer.transform.localToWorldMatrix;
                uiMatrix = Video3D.Ins.UIContainer.transform.localToWorldMatrix;
                gamePos = Video3D.Ins.GameContainer.position;

                // The OBJ refers to the MTL by a relative path, so both files must stay in the
                // same folder, as they are written here.
                objBuilder.Append("mtllib ./" + filename + ".mtl\n");

                Frame frame = FrameManager.Ins.PinNewFrame();
                // This first pass covers all shapes, including disabled ones, and settles every
                // texture's packed state before any material is written. That matters because one
                // unpackable shape can switch a shared texture back to its own PNG.
                for (int i = 0; i < frame.shape3DCount; ++i)
                {
                    ScanMaterial(frame.shapes3D[i]);
                }

                float timeMark = Engine.Ins.time;
                for (int i = 0; i < frame.shape3DCount; ++i)
                {
                    Pattern3D shape = frame.shapes3D[i];
                    // Disabled shapes and shapes whose mesh isn't ready get no material or
                    // geometry, but the index i of the remaining shapes keeps counting them.
                    if (!shape.Enable || !shape.refPattern3D.MeshReady) continue;

                    key.tex = shape.slot.tex;
                    key.palIndex = shape.Palette;
                    // The first pass registered every shape's key, so this lookup always finds a
                    // wrapper.
                    texWrap = texDict[key];
                    // Material and geometry share the index i, which ties each usemtl mtlShape
                    // line to its newmtl entry.
                    ExportMaterial(shape, i);
                    ExportShape(shape, i);

                    if(Engine.Ins.time - timeMark > workingTime)
                    {
                        yield return null;
                        timeMark = Engine.Ins.time;
                    }
                }
                // Released only after the last shape has been read; the backdrop and textures
                // below don't use the frame.
                FrameManager.Ins.ReleasePinnedFrame();

                // The backdrop goes last, so its vertices join the same deduplicated lists and the
                // relative face indices still hold.
                ExportBackdrop();
                
                using (StreamWriter sw = new StreamWriter(objPath))
                {
                    sw.Write(objBuilder.ToString());
                }

                using (StreamWriter sw = new StreamWriter(path + "/" + filename + ".mtl"))
                {
                    sw.Write(mtlBuilder.ToString());
                }

                // Textures are written while the atlas still holds its registrations; the reset
                // comes after.
                ExportTexture(path);
                // Clearing again drops the large builders' content and the texture references
                // until the next export.
                objBuilder.Clear();
                mtlBuilder.Clear();
                texDict.Clear();
                atlas.Reset();
                usedSlices.Clear();
                vertexDict.Clear();
                normalDict.Clear();
                uvDict.Clear();
                Debug.Log(" Exporting model finished after " + (Engine.Ins.time - startTime) + " seconds");
                DalvaRen.UI.NotificationManager.Ins.Notify("Scene exported to " + path, UI.NotificationManager.MsgType.Normal, 4);
                running = 0;
            }
        }

        /// <summary>
        /// Background version. Path setup and matrix capture run on the calling thread; the scan,
        /// geometry and file writing run in a task handed to UnityThreadHelper.
        /// Interlocked.Exchange claims the flag atomically, so concurrent calls start at most one
        /// export. The flag is released only at the end of the task.
        /// </summary>
        public static void ExportInBg(string exportPath, string filename)
        {
            if (Interlocked.Exchange(ref running, 1) == 0)
            {
                float startTime = Engine.Ins.time;
                int index = 0;
                string path = string.Empty;
                do
                {
                    index++;
                    path = exportPath + "/view" + index.ToString();
                } while (Directory.Exists(path));

                Directory.CreateDirectory(path);
                string objPath = path + "/" + filename + ".obj";
                Debug.Log("Exporting current view to " + objPath);


                objBuilder.Clear();
                mtlBuilder.Clear();
                texDict.Clear();
                atlas.Reset();
                usedSlices.Clear();
                vertexDict.Clear();
                normalDict.Clear();
                uvDict.Clear();

                // Container matrices are read here, before dispatch, because Unity transforms
                // belong on the main thread. ExportTile likewise fetches mesh data through the
                // main thread.
                gameMatrix = Video3D.Ins.GameContainer.transform.localToWorldMatrix;
                uiMatrix = Video3D.Ins.UIContainer.transform.localToWorldMatrix;
                gamePos = Video3D.Ins.GameContainer.position;

                objBuilder.Append("mtllib ./" + filename + ".mtl\n");

                UnityThreadHelper.TaskDistributor.Dispatch(() =>
                    {
                        Frame frame = FrameManager.Ins.PinNewFrame();
                        for (int i = 0; i < frame.shape3DCount; ++i)
                        {
                            ScanMaterial(frame.shapes3D[i]);
                        }

                        for (int i = 0; i < frame.shape3DCount; ++i)
                        {
                            Pattern3D shape = frame.shapes3D[i];
                            if (!shape.Enable || !shape.refPattern3D.MeshReady) continue;

                            key.tex = shape.slot.tex;
                            key.palIndex = shape.Palette;
                            texWrap = texDict[key];
                            ExportMaterial(shape, i);
                            ExportShape(shape, i);

                        }
                        FrameManager.Ins.ReleasePinnedFrame();

                        // Backdrop and texture export use a Renderer, Texture2D and PNG encoding,
                        // which belong on Unity's main thread. They run there synchronously before
                        // the files are written, so the backdrop lines still land after all
                        // shapes.
                        Misc.SyncRunInMainThread(delegate { ExportBackdrop(); ExportTexture(path); });
                        using (StreamWriter sw = new StreamWriter(objPath))
                        {
                            sw.Write(objBuilder.ToString());
                        }

                        using (StreamWriter sw = new StreamWriter(path + "/" + filename + ".mtl"))
                        {
                            sw.Write(mtlBuilder.ToString());
                        }
                        objBuilder.Clear();
                        mtlBuilder.Clear();
                        texDict.Clear();
                        atlas.Reset();
                        usedSlices.Clear();
                        vertexDict.Clear();
                        normalDict.Clear();
                        uvDict.Clear();
                        Debug.Log(" Exporting finished after " + (Engine.Ins.time - startTime) + " seconds");
                        DalvaRen.UI.NotificationManager.Ins.Notify("Scene exported", UI.NotificationManager.MsgType.Normal, 4);
                        // The flag is released as the last step, after all shared state is
                        // cleared, so a new export can't start on half-cleared state.
                        Interlocked.Exchange(ref running, 0);
                    });
            }

        }

        #region private methods

        /// <summary>
        /// When the backdrop is enabled, writes it as one flat-colored material whose ambient,
        /// diffuse and specular colors all equal the renderer's material color, followed by its
        /// mesh under that material. Adds nothing when the backdrop is off.
        /// </summary>
        private static void ExportBackdrop()
        {
            if (Backdrop.Ins.Enable)
            {
                GameObject bd = Backdrop.Ins.gameObject;
                Color color = bd.GetComponent<Renderer>().sharedMaterial.color;
                mtlBuilder.AppendLine("newmtl mtlBackdrop");
                mtlBuilder.AppendLine(string.Format("Ka {0} {1} {2}", color.r, color.g, color.b));
                mtlBuilder.AppendLine(string.Format("Kd {0} {1} {2}", color.r, color.g, color.b));
                mtlBuilder.AppendLine(string.Format("Ks {0} {1} {2}", color.r, color.g, color.b));
                mtlBuilder.AppendLine("illum 1");
                mtlBuilder.Append("\n#--------------------------\n");

                objBuilder.AppendFormat("usemtl {0}\n", "mtlBackdrop");
                ExportGameObj(bd);
                objBuilder.Append("\n#--------------------------\n");
            }
        }

        /// <summary>
        /// A shape may use the export atlas only if its depth fits within the texture's smaller
        /// side and it has no texture offset and a tiling of one. The packed UV path in ExportTile
        /// applies neither offset nor tiling. For example, a 16x32 texture accepts a sizeZ of at
        /// most 16.
        /// </summary>
        public static bool IsPackable(this Pattern3D shape)
        {
            var tex = shape.slot.tex;
            return shape.sizeZ <= Mathf.Min(tex.w, tex.h) &&
                    shape.texOffset == Vector2.zero &&
                    shape.texTilting == Vector2.one;
        }


        /// <summary>
        /// Registers one shape's texture and palette. A new pair gets the next index and the name
        /// mtl0, mtl1 and so on; if it is packable, a Direct-format copy drawn with its palette is
        /// placed in the atlas and its slice recorded. A pair already seen can only be downgraded:
        /// once any shape using it can't be packed, the whole wrapper switches to its own PNG,
        /// while its atlas slot stays registered.
        /// </summary>
        private static void ScanMaterial(Pattern3D shape)
        {
            key.tex = shape.slot.tex;
            key.palIndex = shape.Palette;
            if (!texDict.TryGetValue(key, out texWrap))
            {
                texWrap = new TextureWrapper
                {
                    tex = key.tex,
                    index = texDict.Count,
                    palIndex = shape.Palette,
                    packed = shape.IsPackable(),
                    texName = "mtl" + texDict.Count.ToString(),
                };
                texDict[texWrap] = texWrap;
                if (texWrap.packed)
                {
                    // Packing works on a copy, so the shape's own texture keeps its format and
                    // palette.
                    var tex = TextureData.CreateEmpty();
                    tex.CloneFrom(texWrap.tex);
                    tex.ToDirectFormat(texWrap.palIndex);
                    texWrap.slot = atlas.Register(tex);
                    usedSlices.Add(texWrap.slot.slice);
                }
            }
            else
            {
                if (texWrap.packed && !shape.IsPackable())
                {
                    texWrap.packed = false;
                }
            }
        }

        /// <summary>
        /// Writes one material per exported shape, white so the texture shows unchanged, with no
        /// specular. The shape's alpha is written both as d and as its complement Tr, since MTL
        /// readers use one or the other; an alpha of 0.75 gives d 0.75 and Tr 0.25.
        /// </summary>
        private static void ExportMaterial(Pattern3D shape, int index)
        {

            mtlBuilder.AppendFormat("newmtl  mtlShape{0}\n", index.ToString());
            mtlBuilder.AppendLine("Ka 1.000 1.000 1.000");
            mtlBuilder.AppendLine("Kd 1.000 1.000 1.000");
            mtlBuilder.AppendLine("Ks 0.000 0.000 0.000");
            mtlBuilder.AppendLine("d " + shape.alpha);
            mtlBuilder.AppendLine("Tr " + (1f - shape.alpha));
            mtlBuilder.AppendLine("illum 1");
            mtlBuilder.AppendLine(texWrap.TexConfig());
            mtlBuilder.Append("\n#--------------------------\n");

        }

        /// <summary>
        /// Writes each unpacked wrapper as its own PNG drawn with its palette, destroying the
        /// temporary Unity texture after encoding. It then writes one PNG per used atlas slice,
        /// named after the slice number.
        /// </summary>
        private static void ExportTexture(string path)
        {
            foreach (var wrapper in texDict.Values)
            {
                if (!wrapper.packed)
                {
                    var t = wrapper.tex;
                    var texturePath = path + "/" + wrapper.texName + ".png";
                    var texture = t.ToTexture(wrapper.palIndex);
                    File.WriteAllBytes(texturePath, texture.EncodeToPNG());
                    UnityEngine.Object.Destroy(texture);
                }
            }
            atlas.Invalidate();
            foreach (var s in usedSlices)
            {
                Color[] raw;
                // When the atlas can hand out a slice texture, that texture is encoded directly;
                // otherwise the raw pixels are copied into a reused texture of slice size.
                if (atlas.CopyDiffSupport)
                {
                    tempTex = atlas.GetSlice(s);
                }
                else
                {
                    raw = atlas.GetRawSlice(s);
                    if (tempTex == null)
                        tempTex = new Texture2D(atlas.SliceSize, atlas.SliceSize);
                    tempTex.SetPixels(raw);
                }
                File.WriteAllBytes(path + "/atlas" + s.ToString() + ".png", tempTex.EncodeToPNG());
            }
        }

        /// <summary>
        /// Shared buffers that ExportTile fills from each tile mesh, reused so nothing is allocated
        /// per tile.
        /// </summary>
        private static List<Vector3> vertices = new List<Vector3>();
        private static List<int> indices = new List<int>();
        private static List<Vector2> uvs = new List<Vector2>();
        private static List<Vector3> normals = new List<Vector3>();
        /// <summary>
        /// Builds the shape's transform, the container matrix times the shape's own translation,
        /// rotation and scale. It then builds a matrix for each tile and writes that tile's mesh
        /// through ExportTile.
        /// </summary>
        private static void ExportShape(Pattern3D shape, int index)
        {
            objBuilder.AppendFormat("# Shape{0} data\n", index.ToString());
            objBuilder.AppendFormat("usemtl mtlShape{0}\n", index.ToString());

            var size = shape.size;
            Vector3 newScale = shape.scale;
            // Marching meshes are shrunk per axis by size/(size+1); a size of 15 scales that axis
            // by 15/16 = 0.9375.
            if (shape.Mode == RenderAlgo.MARCHING)
            {
                newScale.Scale(new Vector3(size.x / (size.x + 1), size.y / (size.y + 1), size.z / (size.z + 1)));
            }
            Quaternion r;
            // With LAxis the three angle-axis rotations are multiplied in X, Y, Z order. Otherwise
            // Unity's Euler convention is used, which rotates about Z, then X, then Y.
            if (shape.LAxis)
            {
                r = Quaternion.AngleAxis(shape.Rot.x, Vector3.right) *
                 Quaternion.AngleAxis(shape.Rot.y, Vector3.up) *
                 Quaternion.AngleAxis(shape.Rot.z, Vector3.forward);
            }
            else
            {
                r = Quaternion.Euler(shape.Rot.x, shape.Rot.y, shape.Rot.z);
            }

            shapeMatrix = (shape.ui ? uiMatrix : gameMatrix) *
                Matrix4x4.TRS(shape.Pos - gamePos, r, newScale);

            var shape2D = shape.shape;
        
            for (int i = 0, length = shape2D.tiles.Count; i < length; ++i)
            {
                var tile = shape2D.tiles[i];
                tile3D = shape.refPattern3D.Get3D(tile);
                Vector3 local = shape.GetTilePos(tile);
                // Non-background tiles get a small depth push in shape space: hidden tiles move
                // 0.1 along +z and visible ones 0.1 along -z. A term from the low six bits of the
                // tile's order (0 to 63) times Mathf.Epsilon is added as well.
                Vector3 deepOffset = shape.Bg ? Vector3.zero :
                        new Vector3(0, 0, (tile.order & 0b111111) * Mathf.Epsilon + (tile.hidden ? 0.1f : -0.1f));
                // The tile's position is made relative to the shape position, since shapeMatrix
                // already includes that position.
                tileMatrix = shapeMatrix * Matrix4x4.TRS(local - shape.Pos + deepOffset, Quaternion.identity, Vector3.one);
                ExportTile(tile, shape, i);
            }
            objBuilder.Append("\n#--------------------------\n");
        }

        /// <summary>
        /// Writes one tile as an OBJ object: its new positions, normals and UVs, then its faces. It
        /// relies on ExportShape having set tile3D, tileMatrix and texWrap, and on the shared
        /// dictionaries holding everything written earlier in the file.
        /// </summary>
        private static void ExportTile(Tile tile, Pattern3D shape, int tileIndex)
        {

            objBuilder.AppendLine();
            // Object names restart at Tile0 for each shape, so the same names repeat across
            // shapes.
            objBuilder.Append("o Tile").Append(tileIndex.ToString()).AppendLine();

            var mesh = tile3D.mesh;

            bool deform = shape?.AnimEnable ?? false;
            bool v2 = Engine3D.Profile.IsV2Format;
            MeshTopology topo = default;
            // Mesh data is read on Unity's main thread into the shared lists. Topology and indices
            // come from submesh 0 only.
            Misc.SyncRunInMainThread(
                delegate
                {
                    mesh.GetVertices(vertices);
                    mesh.GetIndices(indices, 0);
                    mesh.GetUVs(0, uvs);
                    mesh.GetNormals(normals);
                    topo = mesh.GetSubMesh(0).topology;
                });

            int v;

            Vector3 np = Vector3.zero;
            //v
            for (int i = 0; i < vertices.Count; ++i)
            {
                np = vertices[i];
                // Positions are transformed as points (w = 1), then offset by the shape's
                // deformation when animation is on; the profile format decides which deformer is
                // called.
                np = tileMatrix * new Vector4(np.x, np.y, np.z, 1);
                if (deform)
                    np = np + (v2 ? shape.GetDeform(np) : shape.GetDeformation(np));
                // Negates z to mirror out of Unity's left-handed space; the faces below reverse
                // their winding to match.
                np.z = -np.z;
                // A position already written reuses its index; otherwise it becomes Count+1, the
                // next 1-based OBJ index. Matching uses exact float values.
                if (!vertexDict.TryGetValue(np, out v))
                {
                    var vIndex = vertexDict.Count + 1;
                    newVertexIndex[i] = vIndex;
                    vertexDict[np] = vIndex;
                    AppendV(ref np);
                }
                else
                    newVertexIndex[i] = v;
            }
            objBuilder.AppendLine();

            //vn
            Vector3 nn = Vector3.zero;
            for (int i = 0; i < normals.Count; ++i)
            {
                // The Vector3 becomes a Vector4 with w = 0, so the tile's translation doesn't move
                // normals. The result is not renormalized.
                nn = tileMatrix * normals[i];
                nn.z = -nn.z;
                if (!normalDict.TryGetValue(nn, out v))
                {
                    var vIndex = normalDict.Count + 1;
                    newNormalIndex[i] = vIndex;
                    normalDict[nn] = vIndex;
                    AppendN(ref nn);
                }
                else
                    newNormalIndex[i] = v;

            }
            objBuilder.AppendLine();

            Vector2 uv = Vector2.zero;
            for (int i = 0; i < uvs.Count; ++i)
            {
                var uv0 = uvs[i];
                // Unpacked UVs take the shape's tiling and offset, are scaled by the runtime atlas
                // slice size over the texture's Rect, and have v flipped. With a slice size of
                // 1024 and a Rect.x of 256, u = 0.25 becomes 1.0.
                if (!texWrap.packed)
                {
                    uv = Vector2.Scale(Vector2.Scale(uv0, shape.texTilting) + shape.texOffset,
                        new Vector2((float)Atlas.Ins.SliceSize / texWrap.tex.Rect.x, (float)Atlas.Ins.SliceSize / texWrap.tex.Rect.y));
                    uv.y = -uv.y;
                }
                else
                {
                    // Packed UVs are rescaled from the runtime atlas slice to the export atlas
                    // slice, and the -o offset in the material moves them onto the slot. If the
                    // runtime slice were 2048 and the export slice 256, the factor would be 8.
                    uv = uv0 * new Vector2((float)Atlas.Ins.SliceSize / atlas.SliceSize, (float)Atlas.Ins.SliceSize / atlas.SliceSize);
                }
                // UVs are matched by exact value, like positions; uvDict stores each one as a
                // Vector3 with z = 0.
                if (!uvDict.TryGetValue(uv, out v))
                {
                    var vIndex = uvDict.Count + 1;
                    newUvIndex[i] = vIndex;
                    uvDict[uv] = vIndex;
                    AppendU(ref uv);
                }
                else
                    newUvIndex[i] = v;
            }
            objBuilder.AppendLine();
            // Triangle meshes give one face per three indices; any other topology is read as
            // quads, four indices per face.
            if (topo == MeshTopology.Triangles)
            {
                for (int i = 0; i < indices.Count; i += 3)
                {
                    // Indices are written relative to the end of each list: global index minus
                    // Count minus 1. With 10 positions written, index 8 becomes -3, the third from
                    // the end, which is position 8. The first two corners are swapped to undo the
                    // winding flip caused by negating z.
                    objBuilder.AppendFormat("f {1}/{4}/{7} {0}/{3}/{6} {2}/{5}/{8}\n",
                        newVertexIndex[indices[i]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 1]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 2]] - vertexDict.Count - 1,
                        newUvIndex[indices[i]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 1]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 2]] - uvDict.Count - 1,
                        newNormalIndex[indices[i]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 1]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 2]] - normalDict.Count - 1);
                }
            }
            else
            {
                // Each quad a, b, c, d becomes the triangles b-a-c and c-a-d, both in the same
                // swapped winding.
                for (int i = 0; i < indices.Count; i += 4)
                {
                    objBuilder.AppendFormat("f {1}/{4}/{7} {0}/{3}/{6} {2}/{5}/{8}\n",
                        newVertexIndex[indices[i]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 1]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 2]] - vertexDict.Count - 1,
                        newUvIndex[indices[i]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 1]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 2]] - uvDict.Count - 1,
                        newNormalIndex[indices[i]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 1]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 2]] - normalDict.Count - 1);
                    objBuilder.AppendFormat("f {1}/{4}/{7} {0}/{3}/{6} {2}/{5}/{8}\n",
                        newVertexIndex[indices[i]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 2]] - vertexDict.Count - 1,
                        newVertexIndex[indices[i + 3]] - vertexDict.Count - 1,
                        newUvIndex[indices[i]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 2]] - uvDict.Count - 1,
                        newUvIndex[indices[i + 3]] - uvDict.Count - 1,
                        newNormalIndex[indices[i]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 2]] - normalDict.Count - 1,
                        newNormalIndex[indices[i + 3]] - normalDict.Count - 1);

                }
            }
        }

        /// <summary>
        /// Writes a plain Unity mesh the same way as ExportTile. Positions come from the object's
        /// transform, normals are turned with TransformDirection, which ignores scale, and UVs are
        /// kept as they are. Only the triangle list is read.
        /// </summary>
        private static void ExportGameObj(GameObject gameObj)
        {
            objBuilder.AppendLine();
            objBuilder.AppendFormat("o {0} \n", gameObj.name);

            MeshFilter mf = gameObj.GetComponent<MeshFilter>();
            Mesh mesh = mf.sharedMesh;
            Vector3[] vertices = mesh.vertices;
            Vector3[] normals = mesh.normals;
            Vector2[] uvs = mesh.uv;
            int[] triangle = mesh.triangles;

            //v
            int v;

            Vector3 np = Vector3.zero;
            for (int i = 0; i < vertices.Length; ++i)
            {
                // Mirrored and deduplicated like tile positions, so backdrop vertices that
                // coincide with tile vertices share an index.
                np = mf.transform.TransformPoint(vertices[i]);
                np.z = -np.z;
                if (!vertexDict.TryGetValue(np, out v))
                {
                    var vIndex = vertexDict.Count + 1;
                    newVertexIndex[i] = vIndex;
                    vertexDict[np] = vIndex;
                    AppendV(ref np);
                }
                else
                    newVertexIndex[i] = v;

            }
            objBuilder.AppendLine();

            //vn
            Vector3 nn = Vector3.zero;
            for (int i = 0; i < normals.Length; ++i)
            {
                nn = mf.transform.TransformDirection(normals[i]);
                nn.z = -nn.z;
                if (!normalDict.TryGetValue(nn, out v))
                {
                    var vIndex = normalDict.Count + 1;
                    newNormalIndex[i] = vIndex;
                    normalDict[nn] = vIndex;
                    AppendN(ref nn);
                }
                else
                    newNormalIndex[i] = v;

            }
            objBuilder.AppendLine();

            Vector2 uv = Vector2.zero;
            for (int i = 0; i < uvs.Length; ++i)
            {
                uv = uvs[i];
                if (!uvDict.TryGetValue(uv, out v))
                {
                    var vIndex = uvDict.Count + 1;
                    newUvIndex[i] = vIndex;
                    uvDict[uv] = vIndex;
                    AppendU(ref uv);
                }
                else
                    newUvIndex[i] = v;

            }
            objBuilder.AppendLine();

            // Same relative indexing and swapped corner order as the tile faces.
            for (int i = 0; i < triangle.Length; i += 3)
            {
                objBuilder.AppendFormat("f {1}/{4}/{7} {0}/{3}/{6} {2}/{5}/{8}\n",
                    newVertexIndex[triangle[i]] - vertexDict.Count - 1,
                    newVertexIndex[triangle[i + 1]] - vertexDict.Count - 1,
                    newVertexIndex[triangle[i + 2]] - vertexDict.Count - 1,
                    newUvIndex[triangle[i]] - uvDict.Count - 1,
                    newUvIndex[triangle[i + 1]] - uvDict.Count - 1,
                    newUvIndex[triangle[i + 2]] - uvDict.Count - 1,
                    newNormalIndex[triangle[i]] - normalDict.Count - 1,
                    newNormalIndex[triangle[i + 1]] - normalDict.Count - 1,
                    newNormalIndex[triangle[i + 2]] - normalDict.Count - 1);
            }
        }

        /// <summary>
        /// AppendV, AppendN and AppendU each write one v, vn or vt line. The order of these lines
        /// fixes the 1-based indices stored in the dictionaries.
        /// </summary>
        private static void AppendV(ref Vector3 lv)
        {
            objBuilder.Append("v ").Append(lv.x).Append(" ").Append(lv.y).Append(" ").Append(lv.z).Append(" ").AppendLine();
        }

        private static void AppendN(ref Vector3 wv)
        {
            objBuilder.Append("vn ").Append(wv.x).Append(" ").Append(wv.y).Append(" ").Append(wv.z).Append(" ").AppendLine();
        }

        private static void AppendU(ref Vector2 vt)
        {
            objBuilder.Append("vt ").Append(vt.x).Append(" ").Append(vt.y).Append(" ").AppendLine();
        }

        private static string floatToStr(float number)
        {
            return string.Format("{0:0.######}", number);
        }
        #endregion
    }
}
