using System.Collections.Generic;
using DalvaRen.Utils;
using ProtoBuf;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// The 3D look of a pattern. A Pattern keeps its Pattern3Ds (refPattern3D is the object
    /// itself); each shape of a frame gets pooled copies placed on its tiles (refPattern3D is the
    /// kept one). Editor values go into a copy and AdjustPattern hands them to the kept one.
    /// Positions are in screen pixels, y up, z away from the viewer.
    /// </summary>
    [ProtoContract]
    public class Pattern3D
    {
        const int ScreenHeight = 240;
        [ProtoMember(1)]
        public ZLayer layer;
        [ProtoMember(2)]
        public int sizeZ = 8;
        [ProtoMember(3)]
        public PVector3 scale = new PVector3(1, 1, 1);
        [ProtoMember(4)]
        public PVector3 offset = new PVector3();
        [ProtoMember(5)]
        public PVector3 rot = new PVector3();
        [ProtoMember(6)]
        public PVector3 pivot = new PVector3(0.5f, 0.5f, 0.5f);
        [ProtoMember(7)]
        public float alpha = 1;
        [ProtoMember(8)]
        string tagStr = string.Empty;
        [ProtoMember(9)]
        public float rm;
        // 0 hidden, 1 drawn, 2 shadow only.
        [ProtoMember(10)]
        public int renderStyle = 1;
        [ProtoMember(11)]
        public bool selfConnected;
        [ProtoMember(12)]
        public bool skipGeo;
        [ProtoMember(13)]
        public Geo3DType geo;
        [ProtoMember(14)]
        public bool antiShadow;
        [ProtoMember(15)]
        public bool flip;
        [ProtoMember(16)]
        public bool solid;
        [ProtoMember(17)]
        public int constraintWidth;
        [ProtoMember(18)]
        public int constraintHeight;
        [ProtoMember(19)]
        public bool fullWarp;
        [ProtoMember(20)]
        public PVector3 deltaAmp = new PVector3();
        [ProtoMember(21)]
        public PVector3 deltaPivot = new PVector3();
        [ProtoMember(22)]
        public PMatrix4x4 deltaSpeed = new PMatrix4x4();
        [ProtoMember(23)]
        public PMatrix4x4 deltaOffset = new PMatrix4x4();
        [ProtoMember(24)]
        public TextureData tex;
        // A colour number drawn as empty, besides 0.
        [ProtoMember(25)]
        public sbyte emptyColor;
        // Palette row used instead of the tiles' own; -1 for none.
        [ProtoMember(26)]
        public int customPalette = -1;
        [ProtoMember(27)]
        public bool Enable = true;
        [ProtoMember(28)]
        public bool AnimEnable;
        [ProtoMember(29)]
        public bool LAxis;
        public Vector2 texOffset = Vector2.zero;
        public Vector2 texTilting = Vector2.one;

        [ProtoMember(30)]
        PVector2 serTexOffset { get { return new PVector2(texOffset); } set { texOffset = value; } }
        [ProtoMember(31)]
        PVector2 serTexTilting { get { return new PVector2(texTilting); } set { texTilting = value; } }

        public Pattern3D refPattern3D;
        public Pattern pattern;
        public Shape shape;
        Atlas.Slot texSlot;
        public Vector3 Pos;
        public Vector3 BL;
        public Vector3 size;

        RenderAlgo mode;
        bool meshReady;
        readonly List<Tile3D> tile3Ds = new List<Tile3D>();
        int minX, maxY;
        static readonly Pattern3D defaults = new Pattern3D();

        public Pattern3D()
        {
            refPattern3D = this;
        }

        public Pattern refPattern => refPattern3D.pattern;
        public TextureData defTex => refPattern3D.pattern?.DefTex;
        // The kept Pattern3D's place in the atlas, null until its mesh is made.
        public Atlas.Slot slot => refPattern3D.texSlot;
        public PVector3 Rot => rot;
        public Vector3 BottomLeft => BL + offset;
        public RenderAlgo Mode => refPattern3D.mode;
        public bool MeshReady => refPattern3D.meshReady;
        public bool Bg => shape != null ? shape.Bg : refPattern3D.pattern != null && refPattern3D.pattern.bg;
        public bool ui => Layer == ZLayer.UI;
        public int Palette => customPalette > -1 ? customPalette : shape != null ? shape.palIndex : 0;
        public bool CastingShadow => !antiShadow && (LayerP?.CastShadow ?? true);
        public bool ReceivingShadow => LayerP?.RecvShadow ?? true;

        // An unset layer takes the default one of the settings.
        ZLayer Layer => layer != ZLayer.UNIDENTIFIED ? layer : SettingManager.Ins.Layer?.DefLayer ?? ZLayer.L1;
        SettingManager.LayerP LayerP => SettingManager.Ins.Layer?[Layer];

        public Tile3D Get3D(Tile tile)
        {
            var list = refPattern3D.tile3Ds;
            return list[tile.index < list.Count ? tile.index : 0];
        }

        /// <summary>
        /// Copies the editable values; shareTex keeps the same texture object, otherwise the
        /// texture is copied.
        /// </summary>
        public void CopyFrom(Pattern3D src, bool shareTex)
        {
            layer = src.layer;
            sizeZ = src.sizeZ;
            scale.content = src.scale.content;
            offset.content = src.offset.content;
            rot.content = src.rot.content;
            pivot.content = src.pivot.content;
            alpha = src.alpha;
            tagStr = src.tagStr;
            rm = src.rm;
            renderStyle = src.renderStyle;
            selfConnected = src.selfConnected;
            skipGeo = src.skipGeo;
            geo = src.geo;
            antiShadow = src.antiShadow;
            flip = src.flip;
            solid = src.solid;
            constraintWidth = src.constraintWidth;
            constraintHeight = src.constraintHeight;
            fullWarp = src.fullWarp;
            deltaAmp.content = src.deltaAmp.content;
            deltaPivot.content = src.deltaPivot.content;
            deltaSpeed.content = src.deltaSpeed.content;
            deltaOffset.content = src.deltaOffset.content;
            emptyColor = src.emptyColor;
            customPalette = src.customPalette;
            Enable = src.Enable;
            AnimEnable = src.AnimEnable;
            LAxis = src.LAxis;
            texOffset = src.texOffset;
            texTilting = src.texTilting;
            if (shareTex || src.tex == null)
                tex = src.tex;
            else
            {
                tex = TextureData.CreateEmpty();
                tex.CloneFrom(src.tex);
            }
        }

        internal void ResetDefaults()
        {
            CopyFrom(defaults, true);
            refPattern3D = this;
            pattern = null;
            shape = null;
        }

        // Hands the edited values to the kept Pattern3D and has its meshes made again.
        public void AdjustPattern()
        {
            var r = refPattern3D;
            if (r != this)
            {
                var t = r.tex;
                r.CopyFrom(this, true);
                r.tex = r.tex ?? t;
            }
            r.meshReady = false;
            if (r.pattern != null) PatternManager.Invalidate(r.pattern);
        }

        internal void InvalidateMesh()
        {
            meshReady = false;
        }

        // Main thread: texture into the atlas, one mesh per tile of the pattern.
        internal void BuildMesh()
        {
            var p = pattern;
            var def = p.DefTex;
            if (tex == null || tex.w != def.w || tex.h != def.h)
            {
                tex = TextureData.CreateEmpty();
                tex.CloneFrom(def);
            }
            mode = SettingManager.Ins.RenderMode;
            var atlas = Atlas.Ins;
            texSlot = atlas.Register(tex);
            // Video3D and FrameExporter shrink a marching shape by size / (size + 1), so its
            // meshes and tile places (GetTilePos) are spread by the inverse.
            var stretch = Stretch(new Vector3(def.w, def.h, sizeZ));
            for (int i = 0; i < p.raws.Count; i++)
            {
                if (tile3Ds.Count <= i) tile3Ds.Add(new Tile3D());
                var o = p.TexOrigin(i);
                tile3Ds[i].Build(tex, o.x, o.y, sizeZ, mode, emptyColor, 1f / atlas.SliceSize, stretch);
            }
            meshReady = true;
        }

        // Makes this pooled copy the frame's instance of source on shape s.
        internal void Place(Shape s, Pattern3D source)
        {
            CopyFrom(source, true);
            refPattern3D = source;
            pattern = source.pattern;
            shape = s;
            var tiles = s.tiles;
            minX = int.MaxValue;
            int minY = int.MaxValue, maxX = int.MinValue;
            maxY = int.MinValue;
            for (int i = 0; i < tiles.Count; i++)
            {
                minX = Mathf.Min(minX, tiles[i].x);
                maxX = Mathf.Max(maxX, tiles[i].x);
                minY = Mathf.Min(minY, tiles[i].y);
                maxY = Mathf.Max(maxY, tiles[i].y);
            }
            size = new Vector3(maxX + 8 - minX, maxY + 8 - minY, sizeZ);
            // The layer plane holds the front (FRONT), the middle (CENTER) or the back (BACK).
            var lp = LayerP;
            float z = lp == null ? 0 : lp.Offset - (1 - lp.Coef) * 0.5f * sizeZ;
            BL = new Vector3(minX, ScreenHeight - 8 - maxY, z);
            Pos = BL + (Vector3)offset + Vector3.Scale(pivot, size);
        }

        // Bottom-left-front corner of the tile, the offset included.
        public Vector3 GetTilePos(Tile tile)
        {
            var p = GetOriginalTilePos(tile) + (Vector3)offset;
            return Pos + Vector3.Scale(p - Pos, Stretch(size));
        }

        Vector3 Stretch(Vector3 s)
        {
            if (Mode != RenderAlgo.MARCHING) return Vector3.one;
            return new Vector3((s.x + 1) / s.x, (s.y + 1) / s.y, (s.z + 1) / Mathf.Max(s.z, 1));
        }

        public Vector3 GetOriginalTilePos(Tile tile)
        {
            return BL + new Vector3(tile.x - minX, maxY - tile.y, 0);
        }

        // Animation displacement of a point of the shape (profiles of format 2).
        public Vector3 GetDeform(Vector3 p)
        {
            return Deform(p - BottomLeft);
        }

        public Vector3 GetDeformation(Vector3 p)
        {
            return Deform(p - (BL + Vector3.Scale(deltaPivot, size)));
        }

        // Per axis i: amp_i * sin(speed row i . (x, y, z, time) + offset row i . (x, y, z, 1)).
        Vector3 Deform(Vector3 local)
        {
            var t = new Vector4(local.x, local.y, local.z, Time.time);
            var l = new Vector4(local.x, local.y, local.z, 1);
            var d = Vector3.zero;
            for (int i = 0; i < 3; i++)
                d[i] = deltaAmp[i] * Mathf.Sin(Vector4.Dot(deltaSpeed.content.GetRow(i), t) + Vector4.Dot(deltaOffset.content.GetRow(i), l));
            return d;
        }
    }
}
