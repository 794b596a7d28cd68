/*
 * Drives the scene camera by keeping orbit state (rotation, look-at target, distance) for two
 * camera modes in two-element arrays indexed by the integer value of Mode. It changes that state
 * from gamepad, mouse-wheel and pinch input, then in LateUpdate eases toward it to place this
 * object. It also switches VR runtimes in a coroutine that turns camera rigs on and off. It
 * chooses between drawing the main camera directly and drawing it into a render texture that an
 * extra camera shows. Setting changes are answered on the main thread, and Start must create RtCam
 * before the render method is chosen. Mode, switch time and the per-mode arrays are saved and
 * restored with protobuf.
 */
using UnityEngine;
using System;
using ProtoBuf;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using DalvaRen.UI;
using HedgehogTeam.EasyTouch;
using System.Collections;
using UnityEngine.XR;
using System.IO;
using DalvaRen.Utils;

namespace DalvaRen
{
    [ProtoContract(SkipConstructor = true)]
    public partial class CameraControl : MonoBehaviour
    {
        /// <summary>
        /// Set in Awake; other code reaches this component through it.
        /// </summary>
        public static CameraControl Ins = null;
        [SerializeField]
        GameObject rtObj = null;
        /// <summary>
        /// Instantiated once by InitRTCam; its first child must carry a MeshRenderer, which gets
        /// the render texture.
        /// </summary>
        public GameObject rtPrefab;
        /// <summary>
        /// Created or rebuilt by InitRenderTexture; the main camera draws into it when RenderMethod
        /// is not 0.
        /// </summary>
        RenderTexture renderTexture = null;
        public Camera RtCam { get; private set; }
        public Camera MainCam { get; private set; }
        /// <summary>
        /// One rig per runtime id, so its order must match platforms.
        /// </summary>
        [SerializeField]
        private GameObject[] camRigs;
        /// <summary>
        /// Starts with an empty handler so it can be raised without a null check; raised at the end
        /// of SetVRRuntime.
        /// </summary>
        public event Action runtimeChanged = () => { };
        private float SmoothTime => SettingManager.Ins.SmoothTime;
        //Camera changes

        private readonly Vector3 maxChange = new Vector3(0.4f, 0.4f, 0.4f);
        private readonly Vector3 minChange = new Vector3(0.2f, 0.2f, 0.2f);
        //Controls

        private Vector3 rotVel = Vector3.zero;
        /// <summary>
        /// SmoothDamp velocities; they must persist between frames for the damping to work.
        /// </summary>
        private Vector3 moveVel = Vector3.zero;

        /// <summary>
        /// The index of a name is its runtime id, and names are compared with
        /// XRSettings.loadedDeviceName, so the order must match VRRuntime and camRigs.
        /// </summary>
        private readonly string[] platforms = { "None", "OpenVR", "Oculus" };
        private const float distanceMin = 0f;
        /// <summary>
        /// Scaled by SceneScale before clamping, so Distance stays within [0, 512 × SceneScale].
        /// </summary>
        private const float distanceMax = 512f;
        private const float lerpConstant1 = 0.01f;
        /// <summary>
        /// Share of the remaining gap that currentDistance closes each frame, so the ease depends
        /// on frame rate.
        /// </summary>
        private const float distanceEase = 0.05f;
        //Data

        [NonSerialized][ProtoMember(3, OverwriteList = true)]
        private float[] distance = new float[2];
        [SerializeField]
        private Canvas uiCanvas;

        /// <summary>
        /// Throws if the runtime id is outside camRigs.
        /// </summary>
        public GameObject CamRig => camRigs[VrRuntime];

        [NonSerialized][ProtoMember(4, OverwriteList = true)]
        public PVector3[] rot = new PVector3[2] { new PVector3(), new PVector3() };

        [NonSerialized][ProtoMember(5, OverwriteList = true)]
        public PVector3[] target = new PVector3[2] { new PVector3(), new PVector3() };
        /// <summary>
        /// Until this time, FPV target moves are eased instead of followed exactly.
        /// </summary>
        [ProtoMember(1)] private float switchModeTime;
        [ProtoMember(2)] private CamMode mode;
        // Thread safe
        public CamMode Mode
        {
            get { return mode; }
            set
            {
                // Only a real change restarts the three-second easing window.
                if(value != mode)
                {
                    mode = value;
                    // Time.time is read on the main thread, so the window may start a little after
                    // mode changes.
                    Misc.RunInMainThread(()=>{
                        switchModeTime = Time.time + 3f;
                    });
                }
            }
        }
        Vector3 currentTarget = Vector3.zero;
        Quaternion currentQuat = Quaternion.identity;
        Vector3 currentRot = Vector3.zero;
        // Thread unsafe
        public float Distance
        {
            get
            {
                // Mode picks the slot, so each mode keeps its own distance.
                return distance[(int)Mode];
            }
            set
            {
                // With SceneScale 2 the range is [0, 1024], so a value of 1500 is stored as 1024.
                distance[(int)Mode] = Mathf.Clamp(value,
                    distanceMin * SettingManager.Ins.SceneScale,
                    distanceMax * SettingManager.Ins.SceneScale);
            }
        }
        /// <summary>
        /// Returns the stored element itself, so writes such as Rot.y -= … in ProcessInput change
        /// the current mode's rotation.
        /// </summary>
        public PVector3 Rot
        {
            get
            {
                return rot[(int)Mode];
            }
        }
        
        /// <summary>
        /// As with Rot, SetTarget writes through the returned element.
        /// </summary>
        public PVector3 Target
        {
            get
            {
                return target[(int)Mode];
            }
        }
        Shape fpvShape;
        Tracker tracker;
        public Shape FpvShape
        {
            get { return fpvShape; }
            set{
                fpvShape = value;
                // A non-null shape moves the target to the position of its element 0; null leaves
                // the target in place.
                if(fpvShape != null)
                {
                    SetTarget(fpvShape[0].Pos);
                }
            }
        }
        /// <summary>
        /// Eased distance actually used for placement; it starts at 100 and moves toward Distance.
        /// </summary>
        float currentDistance = 100f;
        /// <summary>
        /// Centre for scene scaling; Start replaces it with the Video3D transform position.
        /// </summary>
        Vector3 videoRoot = new Vector3(128, 120, 0f);
        public void SetTarget(int x, int y, int z)
        {
            SetTarget(new Vector3(x, y, z));
        }
        public void SetTarget(Vector3 pos)
        {
            // Scales the offset from videoRoot, e.g. root (128,120,0), pos (138,120,0), scale 2
            // gives (148,120,0).
            Target.content = videoRoot + (pos - videoRoot) * Video3D.Ins.SceneScale;
        }
        public Vector3 GetTarget()
        {
            // Inverse of SetTarget: (148,120,0) at scale 2 gives back (138,120,0).
            return (Target.content - videoRoot) / Video3D.Ins.SceneScale + videoRoot;
        }
        public Vector3 LookAt
        {
            get => GetTarget();
            set => SetTarget(value);
        }
        public void ResetTracking()
        {
            // Only runtime ids above None have headset tracking to recenter.
            if (SettingManager.Ins.VrRuntime > (int)VRRuntime.None)
            {
                XRDevice.SetTrackingSpaceType(TrackingSpaceType.Stationary);
                InputTracking.Recenter();
            }
        }
        public void ResetView(bool resetTracking = true)
        {
            // Both modes get the same starting rotation.
            rot[0].content = rot[1].content = new Vector3(0.81f, 0.81f, 0f);
            // Distance at which a half-height of 104 fills half the vertical field of view, e.g.
            // fieldOfView 90 gives 104 / tan 45° = 104, times SceneScale; only the current mode's
            // slot is set.
            Distance = 104f / Mathf.Tan(Mathf.Deg2Rad * Camera.main.fieldOfView / 2f) * Video3D.Ins.SceneScale;
            target[0].content = videoRoot;
            target[1].content = videoRoot;
            // Clears any local offset on the main camera inside its rig.
            Camera.main.transform.localRotation = Quaternion.identity;
            Camera.main.transform.localPosition = Vector3.zero;
            if(resetTracking)
            {
                ResetTracking();
            }
        }

        private void Reset()
        {
            // Subscribed to Engine.Ins.onEnd in Start; the work goes through
            // Misc.SyncRunInMainThread because it touches scene objects and settings.
            Misc.SyncRunInMainThread(()=>
            {
                Video3D.Ins.OnSceneScaleChange();
                SettingManager.Ins.GameSpeed = 0f;
                SettingManager.Ins.SmoothTime = SettingManager.DefaultSmoothTime;
                // TPV is set before ResetView so the reset distance lands in the TPV slot.
                SetTPV();
                ResetView(false);
            });
        }
        public bool IsFPV
        {
            get { return Mode == CamMode.FPV; }
        }
        public bool IsTPV
        {
            get { return Mode == CamMode.TPV; }
        }
        public void SetFPV(Shape s = null)
        {
            Mode = CamMode.FPV;
            FpvShape = s;
            // With no shape, as from ToggleMode, the tracker is not started and FpvShape is null.
            if(s != null) tracker.Start(s);
        }
        public void SetTPV()
        {
            Mode = CamMode.TPV;
        }
        public void ToggleMode()
        {
            if(IsFPV)
                SetTPV();
            else
                SetFPV();
        }
        private int VrRuntime { get => SettingManager.Ins.VrRuntime; set => SettingManager.Ins.VrRuntime = value; }
        /// <summary>
        /// Falls back to 0 (None) when the loaded device name matches no entry.
        /// </summary>
        private int CurrentDeviceIndex()
        {
            for(int i = 0; i< platforms.Length; i++)
            {
                if (platforms[i].Equals(XRSettings.loadedDeviceName))
                    return i;
            }
            return 0;
        }
        /// <summary>
        /// Started by name from OnSettingChanged; the yields give Unity a frame between turning
        /// rigs off, loading the device, enabling XR and resetting the view.
        /// </summary>
        public IEnumerator SetVRRuntime()
        {
            yield return null;
            // All rigs go off before the device changes.
            for(int i = 0; i< camRigs.Length; i++)
                camRigs[i].SetActive(false);
            yield return null;
            // Loads only when the loaded device differs from the requested one; an empty device
            // name counts as a match for None.
            if (!platforms[VrRuntime].Equals(XRSettings.loadedDeviceName) &&
                !(VrRuntime == (int)VRRuntime.None && XRSettings.loadedDeviceName.Equals(string.Empty)))
            {
                XRSettings.LoadDeviceByName(new[]{platforms[VrRuntime]});

                yield return null; // Needed to initialize HMD
                if (!(platforms[VrRuntime].Equals(XRSettings.loadedDeviceName) ||
                    (VrRuntime == (int)VRRuntime.None && XRSettings.loadedDeviceName.Equals(string.Empty))) )
                {
                    Debug.Log("Failed to load runtime " + platforms[VrRuntime]);
                    // On failure the setting falls back to whatever device actually loaded,
                    // keeping VrRuntime consistent with the hardware. Its rig is switched on
                    // first: the scene scale change that follows reads Camera.main.
                    camRigs[CurrentDeviceIndex()].SetActive(true);
                    SettingManager.Ins.SetRuntime(CurrentDeviceIndex());
                }
            }
            XRSettings.enabled = true;

            yield return null;

            XRSettings.showDeviceView = SettingManager.Ins.Mirroring;

            Debug.Log("VR Mirroring: " + SettingManager.Ins.Mirroring.ToString());
            Debug.Log("VR Runtime: " + VrRuntime);
            Debug.Log("VR Device: " + XRSettings.loadedDeviceName);
            Debug.Log("VR Model: " + XRDevice.model);
            Debug.Log("HMD Refresh Rate: " + XRDevice.refreshRate);
            // After a failed load this is the rig of the fallback runtime.
            CamRig.SetActive(true);
            yield return null;
            // Also recenters tracking, since the default resetTracking is true.
            ResetView();
            runtimeChanged();
        }

        private void Awake()
        {
            Ins = this;
            tracker = new Tracker(true);
            // Aligns the stored runtime with the device Unity already loaded, or 0 if none
            // matches.
            int runtimeId = 0;
            for (int i = 0; i < platforms.Length; i++)
            {
                if (XRSettings.loadedDeviceName.Equals(platforms[i]))
                {
                    runtimeId = i;
                    break;
                }
            }
            SettingManager.Ins.SetRuntime(runtimeId);
            if (SettingManager.Ins.VrRuntime > (int)VRRuntime.None)
            {
                Debug.Log("VR Runtime: " + VrRuntime);
                Debug.Log("VR Device: " + XRSettings.loadedDeviceName);
                Debug.Log("VR Model: " + XRDevice.model);
                Debug.Log("HMD Refresh Rate: " + XRDevice.refreshRate);
            }
        }
        public void AdjustResolution(int height = -1)
        {
            if(height == -1)
            {
                height = Screen.height;
            }
            // Caps the height at 1080 and sets width to height × 20/18, e.g. a height of 1440
            // gives 1200 × 1080.
            int cappedHeight = Math.Min(1080, height);
            Screen.SetResolution((int)(cappedHeight * 20f / 18f), cappedHeight, Screen.fullScreen);
        }
        void InitRenderTexture()
        {
            // Rebuilds when there is no texture yet or when its width no longer equals the current
            // resolution width × ResScale.
            if (renderTexture == null || renderTexture.width != Screen.currentResolution.width * SettingManager.Ins.ResScale)
            {
                if(renderTexture != null)
                {
                    // Frees the old texture's GPU memory before replacing it.
                    renderTexture.Release();
                }
                // E.g. 1920×1080 at ResScale 0.5 gives 960×540, with no depth buffer.
                renderTexture = new RenderTexture(
                    (int)Mathf.Round(Screen.currentResolution.width * SettingManager.Ins.ResScale),
                    (int)Mathf.Round(Screen.currentResolution.height * SettingManager.Ins.ResScale),
                    0);
                renderTexture.filterMode = FilterMode.Bilinear;
                renderTexture.useDynamicScale = false;
                rtObj = RtCam.transform.GetChild(0).gameObject;
                rtObj.GetComponent<MeshRenderer>().material.mainTexture = renderTexture;
                // The display quad is shown only without VR.
                rtObj.SetActive(SettingManager.Ins.VrRuntime == (int)VRRuntime.None);
            }
        }
        void InitRTCam()
        {
            // Parented beside the main camera so it moves with the same rig.
            GameObject rtCamObj = Instantiate(rtPrefab, Vector3.zero, Quaternion.identity, Camera.main.transform.parent);
            RtCam = rtCamObj.GetComponent<Camera>();
            RtCam.transform.localPosition = Vector3.zero;
            RtCam.transform.localRotation = Quaternion.identity;
            RtCam.clearFlags = CameraClearFlags.SolidColor;
            RtCam.backgroundColor = Color.black;
            RtCam.GetComponent<Camera>().fieldOfView = Camera.main.fieldOfView;
            RtCam.gameObject.SetActive(true);
            // In VR the extra camera draws every layer; otherwise it draws only the UI and RT
            // layers.
            if (SettingManager.Ins.VrRuntime > (int)VRRuntime.None)
            {
                RtCam.cullingMask = -1;
            }
            else
            {
                RtCam.cullingMask = LayerMask.GetMask("UI", "RT");
            }
            InitRenderTexture();
        }

        void UseRenderTextureMethod()
        {
            InitRenderTexture();
            RtCam.gameObject.SetActive(true);
            MainCam.targetTexture = renderTexture;
            // UI is drawn by the extra camera, so the main camera leaves it out.
            MainCam.cullingMask &= ~LayerMask.GetMask("UI");
            uiCanvas.worldCamera = RtCam;
        }
        void UseDirectRenderMethod()
        {
            RtCam.gameObject.SetActive(false);
            // Uses Camera.main rather than MainCam, so it targets whatever camera is tagged main
            // at that moment.
            var main = Camera.main;
            main.targetTexture = null;
            main.cullingMask |= LayerMask.GetMask("UI");
            uiCanvas.worldCamera = main;
        }
        void SetRenderMethod()
        {
            // 0 selects direct drawing; any other value selects the render texture.
            if (SettingManager.Ins.RenderMethod == 0)
            {
                UseDirectRenderMethod();
            } else
            {
                UseRenderTextureMethod();
            }
        }
        void AdjustMirrorMode()
        {
            // Outside VR nothing changes here; in VR the extra camera runs only when mirroring is
            // off.
            if(SettingManager.Ins.VrRuntime > (int)VRRuntime.None)
            {
                if (SettingManager.Ins.Mirroring)
                {
                    RtCam.gameObject.SetActive(false);
                }
                else
                {
                    RtCam.gameObject.SetActive(true);
                }
            }
        }
        private void Start()
        {
            // Must run before ResetView, which places targets at videoRoot.
            videoRoot = Video3D.Ins.transform.position;
            SettingManager.Ins.PropertyChanged += OnSettingChanged; 
            Engine.Ins.onEnd += Reset;
            SetTPV();
            for(int i = 0; i < camRigs.Length; i++)
                camRigs[i].SetActive(false);
            // Awake already stored the runtime, so this rig matches the loaded device.
            camRigs[SettingManager.Ins.VrRuntime].SetActive(true);
            

            ResetView();

            // Read after the rig is active so that Camera.main is that rig's camera.
            MainCam = Camera.main;

            

            // RtCam must exist before SetRenderMethod and AdjustMirrorMode use it.
            InitRTCam();
            SetRenderMethod();
            AdjustMirrorMode();
        }
        void OnEnable()
        {
            // Paired with the removals in OnDisable, so the handlers are not added twice.
            EasyTouch.On_Swipe += On_Swipe;
            EasyTouch.On_Pinch += On_Pinch;
        }

        void OnDisable()
        {
            EasyTouch.On_Swipe -= On_Swipe;
            EasyTouch.On_Pinch -= On_Pinch;
        }
        /// <summary>
        /// Each reaction is queued with Misc.RunInMainThread because it touches scene objects; a
        /// MapEnable change does nothing.
        /// </summary>
        private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "MapEnable")
            {
            } else if(args.PropertyName == "VrRuntimeId")
            {
                // Stops a running switch before restarting it, so two switches do not interleave.
                Misc.RunInMainThread(()=>{StopCoroutine("SetVRRuntime");StartCoroutine("SetVRRuntime");});
            }
            else if (args.PropertyName == "MirroringId")
            {
                Misc.RunInMainThread(()=>{AdjustMirrorMode();});
            }
            else if (args.PropertyName == "SceneScaleId")
            {
                Misc.RunInMainThread(()=>{ResetView(false);});
            }
            else if (args.PropertyName == "RenderMethodId")
            {
                Misc.RunInMainThread(()=>{SetRenderMethod();});
            }
            else if (args.PropertyName == "ResScaleId")
            {
                // Resolution scale only matters for the render-texture method.
                if (SettingManager.Ins.RenderMethod == 1)
                {
                    Misc.RunInMainThread(()=>{SetRenderMethod();});
                }
            }
        }

        public void On_Pinch(Gesture gesture)
        {
            // Pinch zoom only without VR, off the GUI and while the engine runs; e.g. deltaPinch
            // 10 over 0.02 s shortens Distance by 0.2.
            if (VrRuntime == (int)VRRuntime.None && !gesture.isOverGui && Engine.Ins.IsRunning)
            {
                float zoom = Time.deltaTime * gesture.deltaPinch;
                Distance -= zoom;
            }
        }

        /// <summary>
        /// In FPV, follows the tracked shape in the current online frame and fades objects between
        /// the camera and it.
        /// </summary>
        public void _Update()
        {
            if(IsFPV)
            {
                FpvShape = tracker.Track(FrameManager.Ins.OnlineFrame);
                AssureMainCharVisible();
            }
        }
        void Update()
        {
            if (MainCam)
            {
                // Black background when stopped with Skybox set to -1, otherwise the palette
                // colour.
                if (!Engine.Ins.IsRunning && SettingManager.Ins.Skybox == -1)
                {
                    MainCam.backgroundColor = Color.black;
                } else
                {
                    MainCam.backgroundColor = PaletteManager.bgColor;
                }
                if (SettingManager.Ins.VrRuntime == (int)VRRuntime.None)
                {
                    // Without VR, the display quad shows only while running with the
                    // render-texture method.
                    rtObj.SetActive(Engine.Ins.IsRunning && SettingManager.Ins.RenderMethod == 1);
                    RtCam.backgroundColor = MainCam.backgroundColor;
                } else if (!SettingManager.Ins.Mirroring)
                {
                    // In VR without mirroring, the extra camera copies the main camera's clear
                    // settings.
                    RtCam.clearFlags = MainCam.clearFlags;
                    RtCam.backgroundColor = MainCam.backgroundColor;
                }
            }
            
        }
        /// <summary>
        /// Reused by AssureMainCharVisible; as a set it holds each blocking parent once, however
        /// many hits it has.
        /// </summary>
        private readonly HashSet<GameObject> objs = new HashSet<GameObject>();
        private void LateUpdate()
        {
            // Input runs first so this frame's changes are smoothed in the same frame.
            ProcessInput();
            currentRot = Vector3.SmoothDamp(currentRot, Rot, ref rotVel, SmoothTime);

            Quaternion quat;
            // LocalCam turns by y around the forward axis, then by x around the right axis, and
            // ignores z.
            if(!SettingManager.Ins.LocalCam)
            {
                quat = Quaternion.Euler(currentRot);
            } else
            {
                quat = Quaternion.AngleAxis(currentRot.y, Vector3.forward) * Quaternion.AngleAxis(currentRot.x, Vector3.right);
            }
            // E.g. currentDistance 100 with Distance 200 becomes 105 after one frame.
            currentDistance = Mathf.Lerp(currentDistance, Distance, distanceEase);
            if (IsFPV)
            {
                // For three seconds after a mode change the target eases; after that FPV follows
                // the target exactly.
                if(Time.time < switchModeTime)
                    currentTarget = Vector3.SmoothDamp(currentTarget, Target, ref moveVel, SmoothTime);
                else
                    currentTarget = Target;
                // Places the camera currentDistance back along its rotated view axis from the
                // target, facing it.
                transform.position = quat * new Vector3(0, 0, -currentDistance) + currentTarget;
                transform.rotation = quat;
            } else
            {
                SettingManager settingManager = SettingManager.Ins;
                // Shifts the target by half the difference of opposite Clipping values, e.g.
                // Clipping {8,0,0,0} at scale 1 gives an x offset of 4.
                Vector3 clipOffset = new Vector3((settingManager.Clipping[0] - settingManager.Clipping[2]) / 2f, (settingManager.Clipping[1] - settingManager.Clipping[3]) / 2f, 0f) * Video3D.Ins.SceneScale;
                currentTarget = Vector3.SmoothDamp(currentTarget, Target + clipOffset, ref moveVel, SmoothTime);
                transform.position = quat * new Vector3(0, 0, -currentDistance) + currentTarget;
                transform.rotation = quat;
            }
        }

        void ProcessInput()
        {
            // In profile mode, input is ignored while the engine is stopped.
            if (SettingManager.IsProfileMode && !Engine.Ins.IsRunning)
                return;
            float mouseWheel = 0f;
            bool rot_cw = Gamepads.Ins.Pressed(NesButton.STICK_RIGHTX_1);
            bool rot_ccw = Gamepads.Ins.Pressed(NesButton.STICK_RIGHTX_0);
            bool rot_up = Gamepads.Ins.Pressed(NesButton.STICK_RIGHTY_1);
            bool rot_down = Gamepads.Ins.Pressed(NesButton.STICK_RIGHTY_0);
            
            bool translate_up = Gamepads.Ins.Pressed(NesButton.STICK_LEFTX_0);
            bool translate_down = Gamepads.Ins.Pressed(NesButton.STICK_LEFTX_1);
            // Each axis takes one direction per frame, the first pressed one winning, at 30
            // degrees per second.
            if (rot_cw)
            {
                Rot.y -= 30f * Time.deltaTime;
            }
            else if (rot_ccw)
            {
                Rot.y += 30f * Time.deltaTime;
            }

            if (rot_up)
            {
                Rot.x += 30f * Time.deltaTime;
            }
            else if (rot_down)
            {
                Rot.x -= 30f * Time.deltaTime;
            }

            if (translate_up)
            {
                // Stick zoom changes Distance by 70 × SceneScale units per second.
                Distance -= 0.7f * Video3D.Ins.SceneScale * Time.deltaTime * 100f;
            } else if (translate_down)
            {
                Distance += 0.7f * Video3D.Ins.SceneScale * Time.deltaTime * 100f;
            } else if ((mouseWheel = Input.GetAxis("Mouse ScrollWheel")) != 0f)
            {
                if (SettingManager.IsRomMode)
                {
                    if (!VRRaycaster.Ins.IsOverUI())
                    {
                        // E.g. a wheel value of 0.1 over 0.02 s at scale 1 shortens Distance by 6.
                        Distance -= Time.deltaTime * mouseWheel * 3000f * 1f * Video3D.Ins.SceneScale;
                    }
                } else if (Engine.Ins.IsRunning)
                {
                    Distance -= Time.deltaTime * mouseWheel * 3000f * 1f * Video3D.Ins.SceneScale;
                }
            }
            
        }
        public void AssureMainCharVisible()
        {
            if(FpvShape != null)
            {
                var block = Video3D.Ins.block;
                objs.Clear();
                var t = Camera.main.transform;
                // The ray runs from the main camera to the target and is exactly as long as that
                // gap, so objects beyond the target are not hit.
                foreach(var hit in Physics.RaycastAll(t.position, Target - t.position, Vector3.Distance(t.position, Target)))
                {
                    // Hits on the tracked shape are skipped; every other hit adds its collider's
                    // parent.
                    if(hit.transform.parent.GetComponent<TileObject>().shape2D != FpvShape)
                    {
                        objs.Add(hit.collider.transform.parent.gameObject);
                    }
                }
                foreach(var obj in objs)
                {
                    var rdrs = obj.GetComponentsInChildren<MeshRenderer>();
                    foreach(var rdr in rdrs)
                    {
                        // Only renderers still on the normal shader are switched, so faded objects
                        // are not processed again.
                        if(rdr.sharedMaterial.shader == Video3D.Ins.normalMal.shader)
                        {
                            // Reads the renderer's existing block first so its other per-renderer
                            // values survive the swap.
                            rdr.GetPropertyBlock(block);
                            rdr.sharedMaterial = Video3D.Ins.tranMal;
                            block.SetFloat(Video3D.ids[2], 0.5f);
                            rdr.SetPropertyBlock(block);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Writes protobuf fields 1–5: switchModeTime, mode, distance, rot and target.
        /// </summary>
        public byte[] SaveState()
        {
            using (MemoryStream ms = new MemoryStream())
            {
                ms.Position = 0;
                ProtobufHelper.Serializer.Serialize(ms, this);
                return ms.ToArray();
            }
        }
        public void LoadState(byte[] buf)
        {
            Debug.Log("Loading camera info length = " + buf.Length);
            using (MemoryStream ms = new MemoryStream(buf))
            {
                // Fills this existing instance; OverwriteList replaces the arrays instead of
                // appending to them.
                ProtobufHelper.Serializer.Deserialize(ms, this, typeof(CameraControl));
            }
        }
    }
}
