/*
 * Turns each frame taken from FrameManager into Unity objects. Pooled ShapeObject and TileObject
 * instances are parented, placed and given per-renderer shader values, so each enabled 3D shape
 * and its tiles draw with one of three shared materials. Start builds the materials and the shader
 * property ids, and Init builds the pools and the property block; Update uses all of them, so both
 * must run before it. When the frame counter has not changed, Update skips work: IsRenderSkipable
 * blanks or disables the camera, and OnRenderObject restores it. Objects left over from the
 * previous frame are emptied and returned to objPool.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using UnityEngine;
using UnityEngine.Rendering;
using Valve.VR;
using ThreadLock = System.Threading.Monitor;

namespace DalvaRen
{
    /// <summary>
    /// Singleton component published through Ins in Awake, which Zapper.Start reads.
    /// </summary>
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.NullChecks, false)]
    [Unity.IL2CPP.CompilerServices.Il2CppSetOption(Unity.IL2CPP.CompilerServices.Option.ArrayBoundsChecks, false)]
    public class Video3D : MonoBehaviour
    {
        /// <summary>
        /// Shader property ids indexed by Property and filled once in Start, with Property.Count
        /// entries.
        /// </summary>
        public static   int[]  ids;
        /// <summary>
        /// View rectangle after clipping and scaling, pushed as the global _View each rendered
        /// frame.
        /// </summary>
        private         Vector4 screen;
        public          GameObject tilePrefab, shapePrefab;
        public          TVWrapper  tvWrapper;

        [NonSerialized] public Material normalMal, tranMal, uiMal, shadowMal;
        [SerializeField]       Transform objPool;
        /// <summary>
        /// Pool of tile objects; entries below tileCount are in use in the current frame.
        /// </summary>
        List<TileObject>  tileObjs;
        public List<ShapeObject> shapeObjs;
        /// <summary>
        /// The last counts hold how many pool entries the previous frame used, so Update releases
        /// only the entries that dropped out.
        /// </summary>
        int                   tileCount, lastTileCount, lastShapeCount;
        public int            shapeCount;
        public MaterialPropertyBlock block;
        public Transform             UIContainer, GameContainer;
        public Engine                engine;
        /// <summary>
        /// Used by BoxSelect so that, outside Tile mode, each shape is passed on once per call.
        /// </summary>
        HashSet<Pattern3D> pattern3DSet;
        int gameUILayer, gameObjectLayer, selectionLayer;
        Camera mainCam;
        /// <summary>
        /// Starts at -1, so the first frame is not seen as a repeat unless its counter is also -1.
        /// </summary>
        int lastCounter = -1;
        public static Video3D Ins { get; private set; }

        public float SceneScale { get => SettingManager.Ins.SceneScale; set => SettingManager.Ins.SceneScale = value; }
        /// <summary>
        /// Layer bits for GameObject and GameUI, set in Start.
        /// </summary>
        public int   GameLayerMask { get; private set; }

        /// <summary>
        /// May be raised away from the main thread, so every branch routes its Unity call through
        /// Misc.RunInMainThread. VSync and frame rate changes are applied only when no VR runtime
        /// is active.
        /// </summary>
        void OnSettingChanged(object sender, PropertyChangedEventArgs args)
        {
            switch (args.PropertyName)
            {
                case nameof(SettingManager.GraphicQuality):
                    Misc.RunInMainThread(() => QualitySettings.SetQualityLevel(SettingManager.Ins.GraphicQuality));
                    break;
                case nameof(SettingManager.VSyncId) when SettingManager.Ins.VrRuntime == (int)VRRuntime.None:
                    Misc.RunInMainThread(() => QualitySettings.vSyncCount = SettingManager.Ins.VSync);
                    break;
                case nameof(SettingManager.FrameRateId) when SettingManager.Ins.VrRuntime == (int)VRRuntime.None:
                    Misc.RunInMainThread(() => Application.targetFrameRate = SettingManager.Ins.FrameRate);
                    break;
                case nameof(SettingManager.SceneScaleId):
                    Misc.RunInMainThread(() => OnSceneScaleChange());
                    break;
            }
        }

        /// <summary>
        /// Scales linearly with SceneScale; for example, a scale of 2 gives a shadow distance of
        /// 1024, a near plane offset of 4 and a near clip of 0.6.
        /// </summary>
        public void OnSceneScaleChange()
        {
            QualitySettings.shadowDistance     = 512 * SceneScale;
            QualitySettings.shadowNearPlaneOffset = 2   * SceneScale;
            Camera.main.nearClipPlane          = .3f    * SceneScale;
        }

        /// <summary>
        /// Indexes both shaderProperties and ids, so the order must match the names array; Count is
        /// the array length.
        /// </summary>
        public enum Property
        {
            View,
            PalTex,
            Alpha,
            Gray,
            PalIndex,
            TilePosInShape,
            Animated,
            TexST,
            TexIndex,
            Amp,
            Offset,
            Speed,
            Size,
            TexOfsTil,
            Count
        }

        /// <summary>
        /// Kept in the same order as Property.
        /// </summary>
        static readonly string[] shaderProperties =
        {
            "_View", "_PalTex", "_Alpha", "_Gray", "_PalIndex", "_TilePosInShape", "_Animated", "_TexST", "_TexIndex",
            "_Amp",  "_Offset", "_Speed", "_Size",
            "_TexOfsTil"
        };

        /// <summary>
        /// The 256x240 screen rectangle; SceneCenter is its midpoint on both corners, so scaling
        /// happens about the centre.
        /// </summary>
        static readonly Vector4 defScreen = new Vector4(0, 0, 256, 240);
        public static   Vector4 SceneCenter = new Vector4(128, 120, 128, 120);

        /// <summary>
        /// Sets Ins first so components that start later can reach this instance.
        /// </summary>
        void Awake()
        {
            Ins = this;
            QualitySettings.SetQualityLevel(SettingManager.Ins.GraphicQuality);
            QualitySettings.maxQueuedFrames     = -1;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            Application.targetFrameRate         = -1;
            QualitySettings.vSyncCount          = SettingManager.Ins.VSync;
            QualitySettings.antiAliasing      = 0;
            QualitySettings.anisotropicFiltering = AnisotropicFiltering.Enable;
            QualitySettings.vSyncCount          = SettingManager.Ins.VSync;
            Application.targetFrameRate         = -1;
        }

        /// <summary>
        /// Shadows are enabled only where GPU instancing is supported. All three materials sample
        /// the same atlas texture array. This needs Emulator.Ins and Atlas.Ins to exist already.
        /// </summary>
        void Start()
        {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            if (SystemInfo.supportsInstancing)
            {
                QualitySettings.shadows = ShadowQuality.HardOnly;
                Debug.Log("Gpu instancing is supported.");
            }
            else
            {
                QualitySettings.shadows = ShadowQuality.Disable;
                Debug.Log("Gpu instancing is not supported.");
            }

            engine          = Emulator.Ins.engine;
            normalMal       = new Material(Shader.Find("3dnes/normal"));
            normalMal.SetTexture("_MainTexArr", Atlas.Ins.atlas);
            normalMal.enableInstancing = SystemInfo.supportsInstancing;
            tranMal         = new Material(Shader.Find("3dnes/tran"));
            tranMal.SetTexture("_MainTexArr", Atlas.Ins.atlas);
            tranMal.enableInstancing = SystemInfo.supportsInstancing;
            uiMal           = new Material(Shader.Find("3dnes/ui"));
            uiMal.SetTexture("_MainTexArr", Atlas.Ins.atlas);
            uiMal.enableInstancing = SystemInfo.supportsInstancing;

            ids = new int[(int) Property.Count];
            for (int i = 0; i < ids.Length; i++) ids[i] = Shader.PropertyToID(shaderProperties[i]);
            gameUILayer    = LayerMask.NameToLayer("GameUI");
            gameObjectLayer = LayerMask.NameToLayer("GameObject");
            selectionLayer  = LayerMask.NameToLayer("Selection");
            // For example, layers 8 and 9 give the mask 0x300.
            GameLayerMask   = (1 << gameObjectLayer) | (1           << gameUILayer);
            mainCam         = Camera.main;
        }

        /// <summary>
        /// Appends n pooled tiles under objPool, each named by its position in the list.
        /// </summary>
        void CreateNewTileObject(int n)
        {
            for (int i = 0; i < n; i++)
            {
                var tileObj = Instantiate(tilePrefab, objPool).GetComponent<TileObject>();
                tileObjs.Add(tileObj);
                tileObj.name = "Tile " + tileObjs.Count;
            }
        }

        void CreateNewShapeObject(int n)
        {
            for (int i = 0; i < n; i++)
            {
                var shapeObj = Instantiate(shapePrefab, objPool).GetComponent<ShapeObject>();
                shapeObjs.Add(shapeObj);
                shapeObj.name = "Shape" + shapeObjs.Count;
            }
        }

        /// <summary>
        /// Pre-allocates 1024 shapes and 2048 tiles and resets all counters; Update indexes these
        /// lists, so Init must come first.
        /// </summary>
        public void Init(VideoInfo info)
        {
            block      = new MaterialPropertyBlock();
            shapeObjs = new List<ShapeObject>();
            tileObjs   = new List<TileObject>();
            CreateNewShapeObject(1024);
            CreateNewTileObject(2048);
            tileCount = lastTileCount = shapeCount = lastShapeCount = 0;
            pattern3DSet = new HashSet<Pattern3D>();
            tvWrapper.SetSize(new Vector3(256, 240, 128));
        }

        /// <summary>
        /// Casts a ray from the camera toward each tile in use and counts a hit when anything on
        /// the Selection layer lies within 2000 units. In Tile mode every hit tile is passed on;
        /// otherwise only the first hit tile of each shape3D is passed on. Returns whether any ray
        /// hit.
        /// </summary>
        public bool BoxSelect()
        {
            bool hit = false;
            pattern3DSet.Clear();
            for (int i = 0; i < tileCount; i++)
            {
                if (Physics.Raycast(mainCam.transform.position, tileObjs[i].transform.position - mainCam.transform.position, 2000, 1 << selectionLayer))
                {
                    hit = true;
                    var tileObj = tileObjs[i];
                    if (FrameManager.Ins.Mode == SelectionMode.Tile)
                        FrameManager.Ins.InteractWithTile(tileObj);
                    else if (!pattern3DSet.Contains(tileObj.shape3D))
                    {
                        pattern3DSet.Add(tileObj.shape3D);
                        FrameManager.Ins.InteractWithTile(tileObj);
                    }
                }
            }
            return hit;
        }

        /// <summary>
        /// Skips only outside VR, with SkipFrame on, the engine running and the counter unchanged
        /// since the last rendered frame. RenderMethod 1 disables the camera; otherwise the culling
        /// mask and clear flags are saved and blanked, so the camera draws nothing and clears
        /// nothing. The frame is released here because Update returns before its own release.
        /// </summary>
        private bool IsRenderSkipable()
        {
            if (SettingManager.Ins.VrRuntime == (int)VRRuntime.None && SettingManager.Ins.SkipFrame && Engine.Ins.IsRunning && lastCounter == currentCounter)
            {
                if (SettingManager.Ins.RenderMethod == 1) {
                    mainCam.enabled = false;
                } else {
                    clearFlags = mainCam.clearFlags;
                    cullingMasks = mainCam.cullingMask;
                    mainCam.cullingMask = 0;
                    mainCam.clearFlags = CameraClearFlags.Nothing;
                }
                FrameManager.Ins.ReleaseOnlineFrame();
                return true;
            }
            return false;
        }

        private bool skipRender = false;
        private int currentCounter = 0;
        private CameraClearFlags clearFlags;
        private int cullingMasks;
        Rect tileRect = new Rect(0, 0, 8, 8);
        const float error = 1e-3f;

        /// <summary>
        /// Undoes the camera change made by IsRenderSkipable, using the values it saved.
        /// </summary>
        void OnRenderObject()
        {
            if (skipRender) {
                if (SettingManager.Ins.RenderMethod == 1) {
                    mainCam.enabled = true;
                } else {
                    mainCam.cullingMask = cullingMasks;
                    mainCam.clearFlags = clearFlags;
                }
            }
            skipRender = false;
        }

        /// <summary>
        /// Renders one frame: a skip check, global shader values, then shapes and tiles placed from
        /// the pools, then release of the unused entries and of the frame.
        /// </summary>
        public  void Update()
        {
            if (mainCam?.isActiveAndEnabled != true) mainCam = Camera.main;

            if (!mainCam) return;
            var frame = FrameManager.Ins.GetNewOnlineFrame();
            currentCounter = frame.frameCounter;
            // The result is stored in skipRender so that OnRenderObject knows to restore the
            // camera.
            if (skipRender = IsRenderSkipable()) return;
            lastCounter = currentCounter;
            bool oldFormat = Engine3D.Engine3D.Profile.IsV2Format;
            var settings   = SettingManager.Ins;
            // Clipping[0] and [1] move the minimum corner in, and [2] and [3] pull the maximum
            // corner in; for example, {8,0,8,0} gives (8,0,248,240).
            screen = defScreen + new Vector4(settings.Clipping[0], settings.Clipping[1], -settings.Clipping[2],
                -settings.Clipping[3]);
            // Scales about the centre; for example, (0,0,256,240) at scale 2 becomes
            // (-128,-120,384,360).
            screen = SceneCenter + (screen - SceneCenter) * SceneScale;
            Shader.SetGlobalVector(ids[(int) Property.View], screen);
            Shader.SetGlobalFloat("_NesTime", frame.time);
            tvWrapper.gameObject.SetActive(engine.IsRunning && settings.TVBox > 0);
            tvWrapper.SetClipping(settings.Clipping);
            tvWrapper.SetColor(PaletteManager.bgColor);
            var palTex = PaletteManager.GetTexture(frame.colorPalette);
            normalMal.SetTexture(ids[(int) Property.PalTex], palTex);
            tranMal.SetTexture(ids[(int) Property.PalTex], palTex);
            uiMal.SetTexture(ids[(int) Property.PalTex], palTex);
            // Grows the pools before they are indexed when the frame holds more shapes or tiles
            // than exist.
            if (frame.shape3DCount > shapeObjs.Count) CreateNewShapeObject(frame.shape3DCount - shapeObjs.Count / 2);
            if (frame.tile3DCount  > tileObjs.Count) CreateNewTileObject(frame.tile3DCount);
            // These counters also serve as cursors into the pools while the loop below claims
            // objects.
            tileCount               = 0;
            shapeCount              = 0;
            GameContainer.localScale = new Vector3(SceneScale, SceneScale, SceneScale);
            Vector3 offset = Vector3.zero;
            for (int i = 0; i < frame.shape3DCount; i++)
            {
                var shape3D = frame.shapes3D[i];
                var shape   = shape3D.shape;
                // Shapes without an owner, shapes that are disabled, shapes with no atlas slot and
                // shapes whose mesh is not ready claim no pool object.
                if ((shape.Owner == null ||shape3D.Enable == false)) continue;
                var refPattern3D = shape3D.refPattern3D;
                var slot         = shape3D.slot;
                int layer        = shape3D.ui ? gameUILayer : gameObjectLayer;
                if (slot == null || !refPattern3D.MeshReady) continue;
                var shapeObj = shapeObjs[shapeCount++];
                var shapeTrf = shapeObj.transform;
                shapeObj.shape3D = shape3D;
                var parent = shape3D.ui ? UIContainer : GameContainer;
                if (shapeTrf.parent != parent)
                    shapeTrf.SetParent(parent);
                var shapeScale = (Vector3) shape3D.scale;
                var shapeSize  = shape3D.size;
                // Marching meshes are scaled by n/(n+1) on each axis; a size of 8 gives 8/9, about
                // 0.889.
                if (shape3D.Mode == RenderAlgo.MARCHING)
                    shapeScale.Scale(new Vector3(shapeSize.x    / (shapeSize.x    + 1), shapeSize.y    / (shapeSize.y    + 1),
                        shapeSize.z / (shapeSize.z + 1)));
                shapeTrf.localPosition = shape3D.Pos - GameContainer.position;
                shapeTrf.localScale    = shapeScale;
                // LAxis multiplies the X, Y and Z rotations in that order; the other branch uses
                // Unity's Euler order.
                if (shape3D.LAxis)
                    shapeTrf.localRotation = Quaternion.AngleAxis(shape3D.Rot.x, Vector3.right) *
                                             Quaternion.AngleAxis(shape3D.Rot.y,   Vector3.up)  *
                                             Quaternion.AngleAxis(shape3D.Rot.z,   Vector3.forward);
                else
                    shapeTrf.localRotation = Quaternion.Euler(shape3D.Rot.x,      shape3D.Rot.y, shape3D.Rot.z);
                // UI shapes use uiMal; opaque shapes (alpha 1) and renderStyle 2 use normalMal;
                // all others use tranMal.
                var material = shape3D.ui
                    ? uiMal
                    : shape3D.alpha == 1 || shape3D.renderStyle == 2
                        ? normalMal
                        : tranMal;
                // Only normalMal shapes can cast shadows, and only while shadows are on.
                bool castShadow = (QualitySettings.shadows != ShadowQuality.Disable) && material == normalMal && shape3D.CastingShadow;
                bool animated = shape3D.AnimEnable;
                bool receiveShadow = shape3D.ReceivingShadow;
                // One block is reused for every renderer. Shape values are set here, and per-tile
                // values are overwritten before each SetPropertyBlock.
                block.Clear();
                block.SetFloat(ids[(int) Property.Alpha], shape3D.alpha);
                block.SetFloat(ids[(int) Property.Animated], Convert.ToInt32(animated));
                block.SetVector(ids[(int) Property.TexST], new Vector4(slot.offset.x, slot.offset.y, slot.texSize.x, slot.texSize.y));
                // The offset is scaled into atlas units; for example, an offset of (0.5,0) with a
                // texSize of (0.25,0.25) gives (0.125,0).
                var texOfsTil = new Vector4(shape3D.texOffset.x * slot.texSize.x, shape3D.texOffset.y * slot.texSize.y, shape3D.texTilting.x, shape3D.texTilting.y);
                block.SetVector(ids[(int) Property.TexOfsTil], texOfsTil);
                block.SetFloat(ids[(int) Property.TexIndex], slot.slice);
                // The pivot is deltaPivot scaled by the shape size plus the bottom-left corner
                // (BottomLeft for the V2 format, BL otherwise); for example, (0.5,0,0) with a size
                // of (16,8,4) gives (8,0,0) plus that corner.
                if (animated)
                {
                    offset = shape3D.deltaPivot;
                    offset.Scale(shapeSize);
                    offset += oldFormat ? shape3D.BottomLeft : shape3D.BL;
                    block.SetVector(ids[(int) Property.Amp], shape3D.deltaAmp.content);
                    block.SetMatrix(ids[(int) Property.Offset], shape3D.deltaOffset);
                    block.SetMatrix(ids[(int) Property.Speed], shape3D.deltaSpeed);
                    block.SetVector(ids[(int) Property.Size], shapeSize);
                }
                var tiles = shape.tiles;
                for (int j = 0; j < tiles.Count; j++)
                {
                    var   tile    = tiles[j];
                    var tilePos = shape3D.GetTilePos(tile);
                    // Tiles of a shape owned by another frame are drawn only when their 8x8
                    // rectangle lies in a pinned area of this frame.
                    if (shape.Owner != frame)
                    {
                        tileRect.position = tilePos;
                        if (!frame.PinnedArea(tileRect)) continue;
                    }
                    var   tileObj = tileObjs[tileCount++];
                    tileObj.transform.SetParent(shapeTrf, false);
                    var tileMr  = tileObj.meshRenderer;
                    tileMr.sharedMaterial = material;
                    // renderStyle 2 draws shadows only, and renderStyle 0 disables the renderer.
                    tileMr.shadowCastingMode = shape3D.renderStyle == 2 ? ShadowCastingMode.ShadowsOnly :
                        castShadow ? ShadowCastingMode.On : ShadowCastingMode.Off;
                    tileMr.receiveShadows = receiveShadow;
                    tileMr.enabled = (shape3D.renderStyle > 0);
                    tileObj.gameObject.layer = layer;
                    var tile3D   = refPattern3D.Get3D(tile);
                    var tileMesh = shape3D.Enable ? tile3D.mesh : null;
                    tileObj.meshFilter.sharedMesh   = tileMesh;
                    // Non-background tiles are pushed along z by 0.1 if hidden and pulled by 0.1
                    // otherwise, plus a tiny amount from the low six bits of their order.
                    Vector3 depthBias = shape.Bg ? Vector3.zero : new Vector3(0, 0, (tile.order & 0x3f) * Mathf.Epsilon + (tile.hidden ? 0.1f : -0.1f));
                    tileObj.transform.localPosition = tilePos - shape3D.Pos + depthBias;
                    tileObj.transform.localRotation = Quaternion.identity;
                    tileObj.transform.localScale    = Vector3.one;
                    tileObj.tile    = tile;
                    tileObj.shape3D = shape3D;
                    tileObj.shape2D = shape;
                    // Tiles are dimmed to 0.3 only when something is selected and the tile is not
                    // part of it.
                    bool selected = !FrameManager.Ins.SomethingIsSelected() || FrameManager.Ins.IsSelected(tileObj);
                    block.SetFloat(ids[(int) Property.Gray], selected ? 1 : 0.3f);
                    if (refPattern3D.tex.format == ColorFormat.Indexed)
                    {
                        // A custom palette of 0 or more wins; otherwise non-background tiles add
                        // 4. The index is sampled at the texel centre, so index 5 gives
                        // 5.5/TableCount.
                        var palIdx = shape3D.customPalette > -1
                            ? shape3D.customPalette
                            : (tile.palette + (shape.bg ? 0 : 4));
                        block.SetFloat(ids[(int) Property.PalIndex], (palIdx + 0.5f) / PaletteIndex.TableCount);
                    }
                    else
                        block.SetFloat(ids[(int) Property.PalIndex], -1);
                    // The tile position is relative to the pivot computed above.
                    if (animated) block.SetVector(ids[(int)Property.TilePosInShape], shape3D.GetOriginalTilePos(tile) - offset);
                    tileMr.SetPropertyBlock(block);
                }
            }

            CameraControl.Ins._Update();
            // Releases tiles used last frame but not this one; for example, with 300 used before
            // and 250 now, entries 250 to 299 are emptied and returned to objPool.
            for (int i = tileCount; i < lastTileCount; i++)
            {
                var tileObj = tileObjs[i];
                tileObj.shape2D             = null;
                tileObj.shape3D             = null;
                tileObj.tile                = null;
                tileObj.meshFilter.sharedMesh = null;
                tileObj.transform.parent    = objPool;
            }

            lastTileCount = tileCount;
            for (int i = shapeCount; i < lastShapeCount; i++)
            {
                var shapeObj = shapeObjs[i];
                shapeObj.shape3D         = null;
                shapeObj.transform.parent = objPool;
            }

            lastShapeCount = shapeCount;
            // Returns the frame taken at the top of Update.
            FrameManager.Ins.ReleaseOnlineFrame();
        }
    }
}
