/*
 * Holds the emulator's user settings in one shared instance, Ins, saves them with protobuf-net to
 * setting.cfg under Info.DataPath, and reports changes through PropertyChanged with a string id
 * for each setting. Most setters compare against the stored value and raise their id only on a
 * real change, so listeners can react to the id instead of polling. The nested LightConfig,
 * PVector4, LayerP and LayerConfig raise their own ids on Ins, so a listener on Ins also sees
 * edits made through sub-objects. Load reads the file into this instance and falls back to
 * DefaultValue on any failure; Save writes the whole object back.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using UnityEngine;
using ProtoBuf;
using UnityEngine.Assertions;
using DalvaRen.Engine3D;

namespace DalvaRen
{
    /// <summary>
    /// Only members marked ProtoMember are written to the file; SelectionMode, TargetFramerate,
    /// RootScale, SmoothTime, the input types and MovieMode last only for the session.
    /// </summary>
    [ProtoContract]
    public class SettingManager : INotifyPropertyChanged
    {
        public const string SelectionModeId = "SelectionModeId";
        Engine3D.SelectionMode selectionMode;
        public Engine3D.SelectionMode SelectionMode
        {
            get
            {
                return selectionMode;
            }
            set
            {
                if (selectionMode != value)
                {
                    selectionMode = value;
                    // Raised through Ins rather than this, so a SettingManager other than the
                    // shared one still notifies the listeners subscribed to Ins, and nothing is
                    // raised while Ins is still null.
                    Ins?.OnPropertyChanged(SelectionModeId);
                }
            }
        }

        public const string ControlMethodId = "ControlMethodId";
        int controlMethod;
        /// <summary>
        /// Tag numbers identify fields in the saved stream, so changing or reusing an existing
        /// number would load older files' values into the wrong member.
        /// </summary>
        [ProtoMember(16)]
        public int ControlMethod
        {
            get
            {
                return controlMethod;
            }
            set
            {
                if (controlMethod != value)
                {
                    controlMethod = value;
                    Ins?.OnPropertyChanged(ControlMethodId);
                }
            }
        }
        /// <summary>
        /// Cache of the last computed rate, returned as is when the getter runs off the main
        /// thread.
        /// </summary>
        float targetFramerate;
        public float TargetFramerate
        {
            get
            {
                // Unity's XR, Screen and QualitySettings values are read only on the main thread
                // here; other threads get the last main-thread result, or 0 if none has happened
                // yet.
                if (UnityThreadHelper.IsMainThread())
                {
                    // Any VR runtime above None uses the headset's refresh rate instead of vSync
                    // or FrameRate.
                    if (VrRuntime > (int)VRRuntime.None)
                    {
#pragma warning disable 0618
                        targetFramerate = UnityEngine.XR.XRDevice.refreshRate;
#pragma warning restore 0618
                    }
                    else
                    {
                        // vSyncCount 1 locks to the display rate and 2 to every second refresh: a
                        // 60 Hz display gives 30, and because refreshRate is an int, 75 Hz gives
                        // 37. Any other count, including 0, falls back to the FrameRate setting.
                        targetFramerate = QualitySettings.vSyncCount == 1 ? Screen.currentResolution.refreshRate
                            : QualitySettings.vSyncCount == 2 ? Screen.currentResolution.refreshRate / 2
                            : FrameRate;
                    }
                }
                return targetFramerate;
            }
        }
        public float TargetTimePerFrame
        {
            get
            {
                // For 90 fps this is about 0.0111 s; if TargetFramerate is 0, float division gives
                // positive infinity rather than throwing.
                return 1.0f / TargetFramerate;
            }
        }

        public const string SceneScaleId = "SceneScaleId";
        /// <summary>
        /// Not saved; SetRuntime recomputes it from the runtime, 1.0 without VR and 0.005 with it.
        /// </summary>
        float rootScale = 1.0f;
        public float RootScale
        {
            get
            {
                return rootScale;
            }
            set
            {
                if (rootScale != value)
                {
                    rootScale = value;

                    Ins?.OnPropertyChanged(SceneScaleId);
                }
            }
        }
        /// <summary>
        /// Effective scale is RootScale times SceneRatio. Outside VR, SceneRatio reads as 1, so
        /// this equals RootScale; in VR, with RootScale 0.005 and SceneRatio 2, it is 0.01.
        /// </summary>
        public float SceneScale
        {
            get
            {
                return RootScale * SceneRatio;
            }
            set
            {
                // Stores the ratio that reproduces the requested scale: asking for 0.01 with
                // RootScale 0.005 stores SceneRatio 2. Outside VR the comparison uses a ratio of 1
                // and the stored ratio reads back as 1, so the scale does not change until a VR
                // runtime is selected.
                if (SceneScale != value)
                {
                    SceneRatio = value / RootScale;
                }
            }
        }

        public const float DefaultSmoothTime = 0.1f;
        /// <summary>
        /// Plain auto-property, not saved and with no change event.
        /// </summary>
        public float SmoothTime { get; set; } = DefaultSmoothTime;

        public const string LightId = "LightId";
        public const string LightDirectionId = "Light.DirectionId";
        public const string LightColorId = "Light.ColorId";
        public const string LightIntensityId = "Light.IntensityId";
        /// <summary>
        /// With SkipConstructor, protobuf-net creates instances without running constructors or
        /// field initializers, so loaded fields start at their type defaults and are filled only
        /// from the stream.
        /// </summary>
        [ProtoContract(SkipConstructor = true)]
        public class LightConfig
        {
            Vector3 direction;
            Color color;
            float intensity;

            [ProtoMember(1)]
            public Vector3 Direction
            {
                get
                {
                    return direction;
                }
                set
                {
                    // Each component setter raises its own id on Ins, so a listener can tell a
                    // direction change from a color or intensity change.
                    if (value != direction)
                    {
                        direction = value;
                        Ins?.OnPropertyChanged(LightDirectionId);
                    }
                }
            }
            [ProtoMember(2)]
            public Color Color
            {
                get
                {
                    return color;
                }
                set
                {
                    if (value != color)
                    {
                        color = value;
                        Ins?.OnPropertyChanged(LightColorId);
                    }
                }
            }

            [ProtoMember(3)]
            public float Intensity
            {
                get
                {
                    return intensity;
                }
                set
                {
                    if (value != intensity)
                    {
                        intensity = value;
                        Ins?.OnPropertyChanged(LightIntensityId);
                    }
                }
            }
        }
        /// <summary>
        /// Serialized through the field, so loading fills it without the private setter and raises
        /// no LightId, although the nested properties still raise their own ids.
        /// </summary>
        [ProtoMember(1)]
        LightConfig light;
        public LightConfig Light
        {
            get
            {
                return light;
            }
            // Unlike most setters, this one raises LightId on every assignment, even when the same
            // object is assigned again.
            private set
            {
                light = value;
                OnPropertyChanged(LightId);
            }
        }

        public const string BgColorId = "BgColorId";
        bool bgColor;
        [ProtoMember(2)]
        public bool BgColor
        {
            get { return bgColor; }
            set
            {
                if (bgColor != value)
                {
                    bgColor = value;
                    OnPropertyChanged(BgColorId);
                }
            }
        }

        public const string CustomBgColorId = "CustomBgColorId";
        Color customBgColor;
        [ProtoMember(3)]
        public Color CustomBgColor
        {
            get { return customBgColor; }
            set
            {
                if (customBgColor != value)
                {
                    customBgColor = value;
                    OnPropertyChanged(CustomBgColorId);
                }
            }
        }


        /// <summary>
        /// Both ids are the same string, so listeners cannot tell an element edit from a
        /// replacement of the whole PVector4 by id alone.
        /// </summary>
        public const string ClippingElementId = "Clipping";
        public const string ClippingId = "Clipping";
        [ProtoContract(SkipConstructor = true)]
        public class PVector4
        {
            public Vector4 target;

            /// <summary>
            /// Returns the Vector4 by value, so changes to the result do not reach the settings.
            /// </summary>
            public static implicit operator Vector4(PVector4 v)
            {
                return v.target;
            }

            /// <summary>
            /// Skipped on load because of SkipConstructor; target then stays at the struct default,
            /// which is also zero.
            /// </summary>
            public PVector4()
            {
                target = Vector4.zero;
            }

            /// <summary>
            /// Indices 0 to 3 map to x, y, z and w; any other index makes Vector4 throw.
            /// </summary>
            public float this[int index]
            {
                get { return target[index]; }
                set
                {
                    if (value != target[index])
                    {
                        target[index] = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            /// <summary>
            /// The four floats are serialized through these properties, so loading goes through the
            /// setters and raises ClippingElementId for each component that changes.
            /// </summary>
            [ProtoMember(1)]
            public float x
            {
                get
                {
                    return target.x;
                }
                set
                {
                    if (value != x)
                    {
                        target.x = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }
            [ProtoMember(2)]
            public float y
            {
                get
                {
                    return target.y;
                }
                set
                {
                    if (value != y)
                    {
                        target.y = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }
            [ProtoMember(3)]
            public float z
            {
                get
                {
                    return target.z;
                }
                set
                {
                    if (value != z)
                    {
                        target.z = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }

            [ProtoMember(4)]
            public float w
            {
                get
                {
                    return target.w;
                }
                set
                {
                    if (value != w)
                    {
                        target.w = value;
                        Ins?.OnPropertyChanged(ClippingElementId);
                    }
                }
            }
        }
        [ProtoMember(4)]
        PVector4 clipping;
        public PVector4 Clipping
        {
            get
            {
                return clipping;
            }
            private set
            {
                clipping = value;
                // Raises ClippingId on every assignment without comparing, like the other setters
                // for nested objects.
                OnPropertyChanged(ClippingId);
            }
        }

        public const string MapEnableId = "MapEnable";
        bool mapEnable;
        [ProtoMember(5)]
        public bool MapEnable
        {
            get
            {
                return mapEnable;
            }
            set
            {
                if (mapEnable != value)
                {
                    mapEnable = value;
                    OnPropertyChanged(MapEnableId);
                }
            }
        }

        public const string LayerAlignedId = "Layer.Aligned";
        public const string LayerOffsetId = "Layer.Offset";
        public const string LayerDefLayerId = "Layer.DefLayer";
        public const string LayerAutoId = "Layer.Auto";
        [ProtoContract(SkipConstructor = true)]
        public class LayerP
        {
            float offset;
            Alignment aligned;
            /// <summary>
            /// The integer value of Aligned indexes this table, giving 1, 0 or -1 through Coef; an
            /// Alignment whose value is outside 0 to 2 makes Coef throw.
            /// </summary>
            static readonly float[] coef = new float[] { 1, 0, -1 };

            [ProtoMember(1)]
            public float Offset
            {
                get
                {
                    return offset;
                }
                set
                {
                    if (value != offset)
                    {
                        offset = value;
                        Ins?.OnPropertyChanged(LayerOffsetId);
                    }
                }
            }
            [ProtoMember(2)]
            public Alignment Aligned
            {
                get
                {
                    return aligned;
                }
                set
                {
                    if (value != aligned)
                    {
                        aligned = value;
                        Ins?.OnPropertyChanged(LayerAlignedId);
                    }
                }
            }
            public float Coef
            {
                get
                {
                    return coef[(int)aligned];
                }
            }
            /// <summary>
            /// These two raise no change event, and LayerConfig.AfterDes overwrites both after
            /// every load, so their saved values do not survive loading.
            /// </summary>
            [ProtoMember(3)]
            public bool CastShadow { get; set; } = true;
            [ProtoMember(4)]
            public bool RecvShadow { get; set; } = true;
        }
        [ProtoContract(SkipConstructor = true)]
        public class LayerConfig
        {
            /// <summary>
            /// Six layers, reached by number or by ZLayer value; OverwriteList makes a loaded array
            /// replace this one instead of appending to it.
            /// </summary>
            [ProtoMember(1, OverwriteList = true)]
            LayerP[] layer = new LayerP[6];
            /// <summary>
            /// Gives every slot a LayerP so the indexers never return null on a config built in
            /// code; protobuf-net skips this constructor because of SkipConstructor, so a loaded
            /// config's array comes only from the stream.
            /// </summary>
            public LayerConfig()
            {
                for (int i = 0; i < layer.Length; i++)
                    layer[i] = new LayerP();
            }
            [ProtoAfterDeserialization]
            void AfterDes()
            {
                // Resets shadows by index after loading: only layer 2 casts, layers 2 and up
                // receive, and layers 0 and 1 do neither. For example, i = 4 gives cast false and
                // receive true.
                for (int i = 0; i < layer.Length; i++)
                {
                    layer[i].CastShadow = i == 2;
                    layer[i].RecvShadow = i >= 2;
                }
            }

            /// <summary>
            /// The index must be 0 to 5 or the array access throws.
            /// </summary>
            public LayerP this[int index]
            {
                get { return layer[index]; }
            }
            public LayerP this[ZLayer index]
            {
                // A ZLayer is cast to its integer value, so it must fall within the six slots.
                get { return layer[(int)index]; }
            }

            ZLayer defLayer;
            bool auto;

            [ProtoMember(2)]
            public ZLayer DefLayer
            {
                get
                {
                    return defLayer;
                }
                set
                {
                    if (defLayer != value)
                    {
                        defLayer = value;
                        Ins?.OnPropertyChanged(LayerDefLayerId);
                    }
                }
            }

            [ProtoMember(3)]
            public bool Auto
            {
                get
                {
                    return auto;
                }
                set
                {
                    if (auto != value)
                    {
                        auto = value;
                        Ins?.OnPropertyChanged(LayerAutoId);
                    }
                }
            }
        }
        public const string LayerId = "Layer";
        [ProtoMember(6)]
        LayerConfig layer;
        public LayerConfig Layer
        {
            get
            {
                return layer;
            }
            // Raises LayerId on every assignment; DefaultValue is the only caller shown.
            private set
            {
                layer = value;
                OnPropertyChanged(LayerId);
            }
        }

        public const string LocalCamId = "LocalCamId";
        bool localCam;
        [ProtoMember(25)]
        public bool LocalCam
        {
            get
            {
                return localCam;
            }
            set
            {
                if (localCam != value)
                {
                    localCam = value;
                    OnPropertyChanged(LocalCamId);
                }
            }
        }
        /// <summary>
        /// Alias of LocalCam: same storage and the same LocalCamId event.
        /// </summary>
        public bool TopDownCam
        {
            get
            {
                return LocalCam;
            }
            set
            {
                LocalCam = value;
            }
        }

        public const string GraphicQualityId = "GraphicQuality";
        int graphicQuality;
        [ProtoMember(7)]
        public int GraphicQuality
        {
            get
            {
                return graphicQuality;
            }
            set
            {
                if (graphicQuality != value)
                {
                    graphicQuality = value;
                    OnPropertyChanged(GraphicQualityId);
                }
            }
        }

        public const float VRScale = 0.005f;
        public const float NonVRScale = 1.0f;
        public const string VrRuntimeId = "VrRuntimeId";
        public const string PreVrRuntimeId = "PreVrRuntimeId";
        int vrRuntime;
        /// <summary>
        /// Changes the runtime without raising VrRuntimeId or PreVrRuntimeId; only RootScale's
        /// SceneScaleId fires, and only when the scale actually changes. A value of 0 means no VR
        /// and gives scale 1.0; any other value, negative included, gives 0.005.
        /// </summary>
        public void SetRuntime(int runtime)
        {
            vrRuntime = runtime;
            if (vrRuntime == 0)
            {
                RootScale = NonVRScale;
            }
            else
            {
                RootScale = VRScale;
            }
        }
        /// <summary>
        /// ProtoMember sits on the property, so loading calls this setter and RootScale follows the
        /// saved runtime.
        /// </summary>
        [ProtoMember(8)]
        public int VrRuntime
        {
            get
            {
                return vrRuntime;
            }
            set
            {
                if (vrRuntime != value)
                {
                    // PreVrRuntimeId fires before anything changes so listeners can still read the
                    // old runtime and scale; VrRuntimeId fires after both are updated.
                    OnPropertyChanged(PreVrRuntimeId);
                    SetRuntime(value);
                    OnPropertyChanged(VrRuntimeId);
                }
            }
        }
        bool shadow;
        public const string ShadowId = "ShadowId";
        [ProtoMember(17)]
        public bool Shadow
        {
            get { return shadow; }
            set
            {
                if (value != shadow)
                {
                    shadow = value;
                    OnPropertyChanged(ShadowId);
                }
            }
        }
        public const string VSyncId = "VSyncId";
        int vSync;
        [ProtoMember(9)]
        public int VSync
        {
            get
            {
                return vSync;
            }
            set
            {
                if (vSync != value)
                {
                    vSync = value;
                    OnPropertyChanged(VSyncId);
                }
            }
        }

        public const string FrameRateId = "FrameRateId";
        int frameRate;
        /// <summary>
        /// TargetFramerate uses this value when no VR runtime is set and QualitySettings.vSyncCount
        /// is neither 1 nor 2.
        /// </summary>
        [ProtoMember(10)]
        public int FrameRate
        {
            get
            {
                return frameRate;
            }
            set
            {
                if (value != frameRate)
                {
                    frameRate = value;
                    OnPropertyChanged(FrameRateId);
                }
            }
        }

        public const string GameSpeedId = "GameSpeedId";
        float gameSpeed;
        [ProtoMember(11)]
        public float GameSpeed
        {
            get
            {
                return gameSpeed;
            }
            set
            {
                if (value != gameSpeed)
                {
                    gameSpeed = value;
                    OnPropertyChanged(GameSpeedId);
                }
            }
        }

        public const string VolumeId = "VolumeId";
        float volume;
        [ProtoMember(12)]
        public float Volume
        {
            get
            {
                return volume;
            }
            set
            {
                if (value != volume)
                {
                    volume = value;
                    OnPropertyChanged(VolumeId);
                }
            }
        }

        public const string RenderModeId = "RenderModeId";
        RenderAlgo renderMode;
        [ProtoMember(13)]
        public RenderAlgo RenderMode
        {
            get
            {
                return renderMode;
            }
            set
            {
                if (value != renderMode)
                {
                    renderMode = value;
                    OnPropertyChanged(RenderModeId);
                }
            }
        }

        public const string SavedPattern3DId = "SavePatternId";
        /// <summary>
        /// A loaded list replaces the one in memory; AfterDeser still rejects a load that leaves it
        /// null.
        /// </summary>
        [ProtoMember(14, OverwriteList = true, IsRequired = false)]
        List<RecordedPattern3D> savedPattern3D;
        public List<RecordedPattern3D> SavedPattern3D
        {
            get
            {
                return savedPattern3D;
            }
            // Assigns and raises the event without comparing, so assigning the same list still
            // notifies listeners.
            set
            {
                savedPattern3D = value;
                OnPropertyChanged(SavedPattern3DId);
            }
        }

        public const string SavedAnimPattern3DId = "SaveAnimPatternId";
        [ProtoMember(15, OverwriteList = true, IsRequired = false)]
        List<RecordedPattern3D> saveAnimPattern3D;
        public List<RecordedPattern3D> SaveAnimPattern3D
        {
            get
            {
                return saveAnimPattern3D;
            }
            set
            {
                saveAnimPattern3D = value;
                OnPropertyChanged(SavedAnimPattern3DId);
            }
        }

        public const string SameBgPaletteId = "SameBgPaletteId";
        bool sameBgPalette;
        [ProtoMember(18)]
        public bool SameBgPalette
        {
            get { return sameBgPalette; }
            set
            {
                if (sameBgPalette != value)
                {
                    sameBgPalette = value;
                    OnPropertyChanged(SameBgPaletteId);
                }
            }
        }
        /// <summary>
        /// Alias of SameBgPalette: same storage and the same SameBgPaletteId event.
        /// </summary>
        public bool SamePalette
        {
            get
            {
                return SameBgPalette;
            }
            set
            {
                SameBgPalette = value;
            }
        }

        public const string SameSpPaletteId = "SameSpPaletteId";
        bool sameSpPalette;
        [ProtoMember(37)]
        public bool SameSpPalette
        {
            get { return sameSpPalette; }
            set
            {
                if (sameSpPalette != value)
                {
                    sameSpPalette = value;
                    OnPropertyChanged(SameSpPaletteId);
                }
            }
        }

        public const string SpriteToleranceId = "SpriteToleranceId";
        int spriteTolerance;
        [ProtoMember(19)]
        public int SpriteTolerance
        {
            get { return spriteTolerance; }
            set
            {
                if (spriteTolerance != value)
                {
                    spriteTolerance = value;
                    OnPropertyChanged(SpriteToleranceId);
                }
            }
        }
        public const string ScanDirectionId = "ScanDirectionId";
        int scanDirection;
        [ProtoMember(20)]
        public int ScanDirection
        {
            get
            {
                return scanDirection;
            }
            set
            {
                if (scanDirection != value)
                {
                    scanDirection = value;
                    OnPropertyChanged(ScanDirectionId);
                }
            }
        }

        public const string SkyboxId = "SkyboxId";
        /// <summary>
        /// Starts at -1; SkyboxEnable treats only values above 0 as enabled, so -1 and 0 both mean
        /// off.
        /// </summary>
        int skybox = -1;
        [ProtoMember(21)]
        public int Skybox
        {
            get { return skybox; }
            set
            {
                if (skybox != value)
                {
                    skybox = value;
                    OnPropertyChanged(SkyboxId);
                }
            }
        }

        public const string CoreId = "CoreId";
        private int core;
        [ProtoMember(22)]
        public int Core
        {
            get { return core; }
            set
            {
                if (core != value)
                {
                    core = value;
                    OnPropertyChanged(CoreId);
                }
            }
        }

        public bool SkyboxEnable
        {
            get
            {
                return skybox > 0;
            }
        }

        public const string MirroringId = "MirroringId";
        bool mirroring = true;
        [ProtoMember(23)]
        public bool Mirroring
        {
            get { return mirroring; }
            set
            {
                if (mirroring != value)
                {
                    mirroring = value;
                    OnPropertyChanged(MirroringId);
                }
            }
        }

        public const string EmptyTileId = "EmptyTileId";
        bool emptyTile;
        [ProtoMember(24)]
        public bool EmptyTile
        {
            get { return emptyTile; }
            set
            {
                if (emptyTile != value)
                {
                    emptyTile = value;
                    OnPropertyChanged(EmptyTileId);
                }
            }
        }

        public const string InputTypeId = "InputTypeId";
        /// <summary>
        /// Two ports, indexed 0 and 1; not saved, so each session starts with InputType value 0 on
        /// both until SetInputType runs.
        /// </summary>
        InputType[] inputTypes = new InputType[2];
        /// <summary>
        /// Ports other than 0 and 1 throw IndexOutOfRangeException.
        /// </summary>
        public InputType GetInputType(int port)
        {
            return inputTypes[port];
        }
        /// <summary>
        /// Replaces both ports together and raises one InputTypeId, so listeners see the new pair
        /// at once rather than one port at a time.
        /// </summary>
        public void SetInputType(InputType port1, InputType port2)
        {
            inputTypes[0] = port1;
            inputTypes[1] = port2;
            OnPropertyChanged(InputTypeId);
        }
        /// <summary>
        /// True if either port is set to Zapper.
        /// </summary>
        public bool ZapperEnable
        {
            get
            {
                return inputTypes[0] == InputType.Zapper || inputTypes[1] == InputType.Zapper;
            }
        }

        public enum MovieModeT
        {
            NONE,
            PLAYBACK,
            RECORDING
        }
        public const string MovieModeId = "MovieModeId";
        /// <summary>
        /// Not saved, so every session starts in NONE.
        /// </summary>
        MovieModeT movieMode = MovieModeT.NONE;
        public MovieModeT MovieMode
        {
            get { return movieMode; }
            set
            {
                if (movieMode != value)
                {
                    movieMode = value;
                    OnPropertyChanged(MovieModeId);
                }
            }
        }

        public const string SceneRatioId = "SceneRatioId";
        float sceneRatio = 1.0f;
        [ProtoMember(26)]
        public float SceneRatio
        {
            // Reads 1 whenever vrRuntime is 0 or negative, while the stored ratio is kept for when
            // a VR runtime is selected again.
            get { return vrRuntime <= 0 ? 1.0f : sceneRatio; }
            set
            {
                // Compares against the stored field rather than the getter, so a ratio set outside
                // VR is still recorded; SceneScaleId fires too because SceneScale is derived from
                // this ratio.
                if (sceneRatio != value)
                {
                    sceneRatio = value;
                    OnPropertyChanged(SceneRatioId);
                    OnPropertyChanged(SceneScaleId);
                }
            }
        }

        public const string EmuMenuId = "EmuMenuId";
        bool emulatedMenuButton;
        [ProtoMember(27)]
        public bool EmulatedMenuButton
        {
            get { return emulatedMenuButton; }
            set
            {
                if (emulatedMenuButton != value)
                {
                    emulatedMenuButton = value;
                    OnPropertyChanged(EmuMenuId);
                }
            }
        }

        public const string RenderMethodId = "RenderMethodId";
        int renderMethod;
        [ProtoMember(28)]
        public int RenderMethod
        {
            get { return renderMethod; }
            set
            {
                if (renderMethod != value)
                {
                    renderMethod = value;
                    OnPropertyChanged(RenderMethodId);
                }
            }
        }

        public const string ResScaleId = "ResScaleId";
        int resScaleIndex;
        /// <summary>
        /// Resolution factors chosen by ResScaleIndex 0 to 4; for example, index 2 gives 0.5 and
        /// index 4 gives 0.25.
        /// </summary>
        static float[] ResScaleArray = new float[]
            {
                1.0f,
                2.0f / 3.0f,
                1.0f / 2.0f,
                1.0f / 3.0f,
                1.0f / 4.0f
            };
        [ProtoMember(29)]
        public int ResScaleIndex
        {
            get { return resScaleIndex; }
            set
            {
                if (resScaleIndex != value)
                {
                    resScaleIndex = value;
                    OnPropertyChanged(ResScaleId);
                }
            }
        }

        public float ResScale
        {
            get
            {
                // The setter does not check the range, so an index outside 0 to 4, whether set in
                // code or loaded from the file, throws here when read.
                return ResScaleArray[ResScaleIndex];
            }
        }

        public const string SkipFrameId = "SkipFrameId";
        bool skipFrame = true;
        [ProtoMember(30)]
        public bool SkipFrame
        {
            get
            {
                // With any VR runtime, frame skipping reads as on whatever the stored flag is.
                if (VrRuntime != (int)VRRuntime.None) return true;
                return skipFrame;
            }
            set
            {
                // In VR the stored flag is forced on and no SkipFrameId is raised, so a value
                // assigned while in VR is discarded.
                if (VrRuntime != (int)VRRuntime.None)
                {
                    skipFrame = true;
                    return;
                }
                if (skipFrame != value)
                {
                    skipFrame = value;
                    OnPropertyChanged(SkipFrameId);
                }
            }
        }

        public const string BgMusicId = "BgMusicId";
        bool bgMusic = true;
        [ProtoMember(31)]
        public bool BGMusic
        {
            get
            {
                return bgMusic;
            }
            set
            {
                if (bgMusic != value)
                {
                    bgMusic = value;
                    OnPropertyChanged(BgMusicId);
                }
            }
        }

        public const string AntiAliasId = "AntiAliasId";
        int antiAlias;
        [ProtoMember(32)]
        public int AntiAlias
        {
            get
            {
                return antiAlias;
            }
            set
            {
                if (antiAlias != value)
                {
                    antiAlias = value;
                    OnPropertyChanged(AntiAliasId);
                }
            }
        }
        public const string AutoTVModeId = "AutoTVModeId";
        bool autoTVMode;
        [ProtoMember(33)]
        public bool AutoTVMode
        {
            get
            {
                return autoTVMode;
            }
            set
            {
                if (autoTVMode != value)
                {
                    autoTVMode = value;
                    OnPropertyChanged(AutoTVModeId);
                }
            }
        }
        public const string TVModeId = "TVModeId";
        TVType tvMode;
        [ProtoMember(34)]
        public TVType TVMode
        {
            get
            {
                return tvMode;
            }
            set
            {
                if (tvMode != value)
                {
                    tvMode = value;
                    OnPropertyChanged(TVModeId);
                }
            }
        }
        public TVInfo TVData
        {
            get
            {
                // Looks up the region data for the current TVMode in TVInfo.RegionInfos.
                return TVInfo.RegionInfos[TVMode];
            }
        }
        public const string TVBoxId = "TVBoxId";
        int tvBox;
        [ProtoMember(35)]
        public int TVBox
        {
            get
            {
                return tvBox;
            }
            set
            {
                if (tvBox != value)
                {
                    tvBox = value;
                    OnPropertyChanged(TVBoxId);
                }
            }
        }
        public const string SortOptionId = "SortOptionId";
        int sortOption;
        [ProtoMember(36)]
        public int SortOption
        {
            get
            {
                return sortOption;
            }
            set
            {
                if (sortOption != value)
                {
                    sortOption = value;
                    OnPropertyChanged(SortOptionId);
                }
            }
        }

        /// <summary>
        /// Static, so the result depends only on EngineMode and not on any instance.
        /// </summary>
        public static bool IsProfileMode
        {
            get
            {
                return EngineMode == EngineModeEnum.PROFILE;
            }
        }
        public static bool IsRomMode
        {
            get
            {
                return EngineMode == EngineModeEnum.ROM;
            }
        }
        public enum EngineModeEnum
        {
            ROM,
            PROFILE
        }

        /// <summary>
        /// Created during type initialization with an empty constructor, so it holds only field
        /// initializers, with null nested objects, until Load or DefaultValue fills it.
        /// </summary>
        public static SettingManager Ins { get; private set; } = new SettingManager();
        const string SettingFile = "setting.cfg";

        public static EngineModeEnum EngineMode { get; set; } = EngineModeEnum.PROFILE;
        /// <summary>
        /// Creates the nested objects first because later lines write through them. Every
        /// assignment goes through the public setters, so each change raises its id as usual.
        /// Members not listed here, such as Skybox, Mirroring or TVMode, keep their current values.
        /// </summary>
        void DefaultValue()
        {
            Debug.Log("Init setting default values");
            Light = new LightConfig();
            Layer = new LayerConfig();
            Clipping = new PVector4();
            SavedPattern3D = new List<RecordedPattern3D>();
            SaveAnimPattern3D = new List<RecordedPattern3D>();

            GraphicQuality = 0;
            // Selects a VR runtime by default, which also sets RootScale to 0.005 and makes
            // SkipFrame read as true.
            VrRuntime = 1;
            VSync = 0;
            FrameRate = 90;
            GameSpeed = 0;
            Volume = 1.0f;
            RenderMode = RenderAlgo.GREEDY;
            AntiAlias = 0;
            ControlMethod = 0;

            Light.Intensity = 1.0f;
            Light.Color = Color.white;
            Light.Direction = new Vector3(1, -1, 1);

            BgColor = true;
            CustomBgColor = Color.black;

            Layer.DefLayer = ZLayer.L1;
            Layer.Auto = false;
            Layer[ZLayer.UI].Offset = 0;
            Layer[ZLayer.UI].Aligned = Alignment.CENTER;
            // Layers 2 to 5 get offsets 0, 12, 24 and 36 with FRONT alignment; only layer 2 casts
            // shadows, and layers 3 to 5 receive them.
            for (int i = 0; i < 4; i++)
            {
                Layer[i + 2].Offset = i * 12;
                Layer[i + 2].Aligned = Alignment.FRONT;
                Layer[i + 2].CastShadow = i == 0;
                Layer[i + 2].RecvShadow = i != 0;
            }

            // Uses the indexer, which raises ClippingElementId on Ins for each component that
            // changes.
            Clipping[0] = 0.1f;
            Clipping[1] = 8.1f;
            Clipping[2] = 8.1f;
            Clipping[3] = 0.1f;

            MapEnable = false;

            // Five named slots in each list: Config1 to Config5 and Deform1 to Deform5.
            for (int i = 0; i < 5; i++)
                SavedPattern3D.Add(new RecordedPattern3D($"Config{i + 1}"));
            for (int i = 0; i < 5; i++)
                SaveAnimPattern3D.Add(new RecordedPattern3D($"Deform{i + 1}"));

            Shadow = true;
        }
        /// <summary>
        /// FileMode.Create replaces any existing file; failures are logged and swallowed, so the
        /// caller gets no sign that saving failed.
        /// </summary>
        public void Save()
        {
            try
            {
                UnityEngine.Debug.Log("Save Setting");
                using (var file = new System.IO.FileStream(System.IO.Path.Combine(Info.DataPath, SettingFile), System.IO.FileMode.Create))
                {
                    ProtobufHelper.Serializer.Serialize(file, this);
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.Message + "\n" + e.StackTrace);
            }
        }
        /// <summary>
        /// Deserializes into this existing instance and merges over its current values rather than
        /// building a new object. Any exception, such as a missing file, a malformed stream or the
        /// check in AfterDeser, is logged and answered with DefaultValue; values read before the
        /// failure remain wherever DefaultValue does not overwrite them.
        /// </summary>
        public void Load()
        {
            try
            {
                using (var file = new System.IO.FileStream(System.IO.Path.Combine(Info.DataPath, SettingFile), System.IO.FileMode.Open))
                {
                    ProtobufHelper.Serializer.Deserialize(file, this, typeof(SettingManager));
                }
            }
            catch (Exception e)
            {
                UnityEngine.Debug.LogError(e.Message + "\n" + e.StackTrace);
                DefaultValue();
            }
        }

        /// <summary>
        /// Runs after protobuf-net fills this instance; a file that leaves any nested object or
        /// list null is rejected by throwing, which Load catches and turns into defaults.
        /// </summary>
        [ProtoAfterDeserialization]
        void AfterDeser()
        {
            if (Light == null
                || Layer == null
                || Clipping == null
                || SavedPattern3D == null
                || SaveAnimPattern3D == null)
                throw new Exception("Saved setting is damaged");
        }
        /// <summary>
        /// Sets nothing beyond field initializers; the nested objects and lists stay null until
        /// Load or DefaultValue.
        /// </summary>
        public SettingManager()
        {
        }
        /// <summary>
        /// Starts with an empty delegate so raising the event never meets null, even with no
        /// subscribers.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };

        /// <summary>
        /// Invokes handlers synchronously on the calling thread, so they run inside whichever
        /// setter fired them, including during deserialization.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
