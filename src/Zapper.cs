/*
 * A VR light gun. Each Update while the engine runs with ZapperEnable on, the component copies the
 * pose of the active controller, casts a ray onto a plane at the Video3D transform, converts the
 * hit into 256x240 screen coordinates with y flipped, and encodes the trigger as bit 4 of State.
 * Other threads read State through Interlocked calls and read Pos through GetMousePos. The active
 * hand switches to the other hand when that hand's trigger is released.
 */
using System.Threading;
using DalvaRen.Utils;
using UnityEngine;
using Valve.VR;
using CurvedUI;

namespace DalvaRen
{
    public class Zapper : MonoBehaviour, IZapper, INespad3D
    {
        public static Zapper Ins;
        [SerializeField] Transform laserBeam;
        GameObject shape;
        Plane ScreenPlane;
        Transform ScreenObject;
        float steamAngleOffset = -39.4f;
        readonly Vector3 steamOffsetRight = new Vector3(-0.00629f, 0.02522f, 0.03069f);
        readonly Vector3 steamOffsetLeft  = new Vector3(0.00629f,  0.02522f, 0.03069f);
        static readonly Vector3 zapperOffset = new Vector3(0.0f, -0.1f, 0.19f);
        CurvedUIInputModule.Hand currentHand = CurvedUIInputModule.Hand.Right;

        public    PVector3 Offset { get; private set; } = new PVector3();

        public Vector2 Pos  { get; private set; } = Vector2.zero;

        private float lastHit = -1;

        /// <summary>
        /// CompareExchange with 0 and 0 acts as an atomic read.
        /// </summary>
        public int State
        {
            get => Interlocked.CompareExchange(ref state, 0, 0);
            private set => Interlocked.Exchange(ref state, value);
        }

        private int state, triggerState;

        public bool Pressed(NesButton button)
        {
            // Tests the button's bits against the latest State.
            return (State & ((int) button)) != 0;
        }

        /// <summary>
        /// Reads the trigger only under OpenVR; under other runtimes it returns false.
        /// </summary>
        private bool TriggerPressed(CurvedUIInputModule.Hand hand)
        {
            if (SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR) {
                SteamVR_Input_Sources src = hand == CurvedUIInputModule.Hand.Left ?
                    SteamVR_Input_Sources.LeftHand : SteamVR_Input_Sources.RightHand;
                return SteamVR_Actions.default_InteractUI.GetState(src);
            }
            return false;
        }

        private bool otherWasPressed = false;
        /// <summary>
        /// Returns the state of the hand that was current on entry. A release of the other trigger
        /// switches the hand from the next call on.
        /// </summary>
        private bool DetectTrigger()
        {
            bool pressed = TriggerPressed(currentHand);
            var otherHand = currentHand == CurvedUIInputModule.Hand.Right ? CurvedUIInputModule.Hand.Left : CurvedUIInputModule.Hand.Right;
            bool otherPressed = TriggerPressed(otherHand);
            if (otherWasPressed && !otherPressed)
                currentHand = otherHand;
            otherWasPressed = otherPressed;
            return pressed;
        }

        /// <summary>
        /// Works only on the main thread. The plane faces -z, moved by Offset.z times the scene
        /// scale. A hit is unscaled relative to the screen origin, moved by Offset and flipped, so
        /// y 40 becomes 200. On a miss, Pos keeps its last value.
        /// </summary>
        public void Process()
        {
            if (UnityThreadHelper.IsMainThread())
            {
                ScreenPlane = new Plane(new Vector3(0f, 0f, -1f),
                    ScreenObject.position + new Vector3(0, 0, Offset.z) * SettingManager.Ins.SceneScale);
                float   dist = 0;
                var laser = new Ray(this.transform.position, this.transform.forward);
                if (ScreenPlane.Raycast(laser, out dist))
                {
                    var pos  = (Vector2) (ScreenObject.position + (laser.GetPoint(dist) - ScreenObject.position) / SettingManager.Ins.SceneScale);
                    pos -= (Vector2) (Offset.content);
                    Pos = new Vector2(pos.x, 240 - pos.y);
                }

                int state = 0;
                // Bit 4 is set while the trigger reads as not pressed and cleared while it is
                // pressed.
                if (!DetectTrigger())       state |= (1 << 4);
                State = state;
            }
        }

        public void GetMousePos(ref int x, ref int y)
        {
            // Truncates toward zero.
            x = (int) Pos.x;
            y = (int) Pos.y;
        }

        void Awake()
        {
            Ins           = this;
        }

        /// <summary>
        /// This must be called on the main thread, because we need to access Unity API here.
        /// </summary>
        public void CheckEnable()
        {
            // Enabled only under a VR runtime, and only then registered as the Gamepads zapper.
            enabled = (SettingManager.Ins.VrRuntime != (int)VRRuntime.None);
            if (enabled) Gamepads.Ins.Zapper = this;
        }

        /// <summary>
        /// Relies on Video3D.Ins, which is set in Awake. Under OpenVR the hand-specific offset is
        /// chosen once here, from the hand that is current at Start.
        /// </summary>
        void Start()
        {
            shape = transform.GetChild(0).gameObject;
            ScreenObject = Video3D.Ins.transform;
            if (ScreenObject == null)
                Debug.LogWarning("Video3D hasn't been initialized yet");
            shape.transform.localPosition = zapperOffset;
            if (SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR)
            {
                if (currentHand == CurvedUIInputModule.Hand.Right)
                    shape.transform.localPosition -= steamOffsetRight;
                else
                    shape.transform.localPosition -= steamOffsetLeft;
            }
        }

        /// <summary>
        /// Copies the pose of the active controller under OpenVR, then tilts it about its local
        /// right axis by 39.4 degrees.
        /// </summary>
        void UpdateTransform()
        {
            Transform src = null;
            if (SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR) {
                src = currentHand == CurvedUIInputModule.Hand.Left
                    ? CurvedUIInputModule.Instance.LeftController.transform
                    : CurvedUIInputModule.Instance.RightController.transform;
            }
            if (src != null) {
                transform.position = src.position;
                transform.rotation = src.rotation;
                if (SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR)
                    transform.Rotate(Vector3.right, -steamAngleOffset);
            }
        }

        /// <summary>
        /// Hides the model and skips all input work while the engine is stopped or the zapper is
        /// disabled.
        /// </summary>
        void Update()
        {
            bool active = Engine.Ins.IsRunning && SettingManager.Ins.ZapperEnable;
            shape?.SetActive(active);
            if (!active)
                return;
            UpdateTransform();
            Process();
        }
    }
}
