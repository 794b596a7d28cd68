/*
 * Tracks left-hand, right-hand and head poses and exposes them as XRState values; it also acts as
 * a pad whose button bits come from a script. Update refreshes the three poses on the main thread
 * each frame. Under VrRuntime 1 it reads SteamVR pose components and derives hand acceleration
 * with one AccEstimator per hand. Under VrRuntime 2 it reads Unity XR devices. Process runs off
 * the main thread and stores the script's result for PadIndex in State. The pad joins gamepad
 * PadIndex while enabled and leaves it when disabled.
 */
namespace DalvaRen
{
    using System.Collections.Generic;
    using UnityEngine;
    using UnityEngine.XR;
    using Valve.VR;
    using DalvaRen.Utils;

    /// <summary>
    /// Pad whose buttons come from a script, fed with the hand and head poses.
    /// </summary>
    public class ScriptPad : MonoBehaviour, INespad3D
    {
        public int PadIndex { get; set; }

        /// <summary>
        /// Awake adds keys only for LeftHand and RightHand, so GetStateOpenVR looks up an estimator
        /// only in its hand branch; the head branch never touches this dictionary.
        /// </summary>
        readonly Dictionary<SteamVR_Input_Sources, AccEstimator> accEstimators = new Dictionary<SteamVR_Input_Sources, AccEstimator>();
        /// <summary>
        /// Filled in OnEnable and keyed by each pose's input source, so a later component with the
        /// same source replaces an earlier one. GetStateOpenVR indexes this directly, so a hand
        /// with no pose component throws.
        /// </summary>
        readonly Dictionary<SteamVR_Input_Sources, SteamVR_Behaviour_Pose> poses = new Dictionary<SteamVR_Input_Sources, SteamVR_Behaviour_Pose>();
        readonly List<XRNodeState> nodeStates = new List<XRNodeState>();
        VelocityEstimator hmdEstimator;
        public int State { get; private set; }

        /// <summary>
        /// These are passed by ref to the GetState methods, which fill them in place; the
        /// properties below return copies of them.
        /// </summary>
        XRState leftHand;
        XRState rightHand;
        XRState head;
        public static ScriptPad Ins;

        public XRState LeftHand
        {
            get
            {
                return leftHand;
            }
        }
        public XRState LH { get => leftHand; }

        public XRState RightHand
        {
            get
            {
                return rightHand;
            }
        }
        public XRState RH { get => rightHand; }

        public XRState Head
        {
            get
            {
                // Reads head from the static instance, not from this object.
                return Ins.head;
            }
        }

        /// <summary>
        /// Ins is reassigned on every Awake, so the last instance to wake is the one Head reads
        /// from.
        /// </summary>
        void Awake()
        {
            leftHand = default(XRState);
            rightHand = default(XRState);
            head = default(XRState);
            accEstimators[SteamVR_Input_Sources.LeftHand] = new AccEstimator();
            accEstimators[SteamVR_Input_Sources.RightHand] = new AccEstimator();
            Ins = this;
        }

        /// <summary>
        /// Setting enabled is queued onto the main thread, so the change takes effect after this
        /// call returns rather than during it.
        /// </summary>
        public void Enable(bool _enabled)
        {
            Misc.RunInMainThread(() =>
            {
                enabled = _enabled;
            });
        }

        void OnEnable()
        {
            // Pose components and the head velocity estimator are gathered only when VrRuntime is
            // 1.
            if(SettingManager.Ins.VrRuntime==(int)VRRuntime.OpenVR)
            {
                // Only pose components under the main camera's parent rig are collected.
                foreach (var pose in CameraControl.Ins.MainCam.transform.parent.GetComponentsInChildren<SteamVR_Behaviour_Pose>())
                {
                    poses[pose.inputSource] = pose;
                }
                hmdEstimator = CameraControl.Ins.MainCam.transform.parent.GetComponentInChildren<VelocityEstimator>();
                hmdEstimator?.BeginEstimatingVelocity();
                // Clears old velocity samples so the first acceleration after enabling is not
                // computed from stale data.
                foreach (var estimator in accEstimators.Values)
                {
                    estimator.Reset();
                }
            }
            // Joins the gamepad chosen by PadIndex; PadIndex must be set before the component is
            // enabled.
            Gamepads.Ins[PadIndex].AddPad(this);
        }

        void OnDisable()
        {
            Gamepads.Ins[PadIndex].RemovePad(this);
            if (SettingManager.Ins.VrRuntime == (int)VRRuntime.OpenVR)
                hmdEstimator?.FinishEstimatingVelocity();
        }

        void GetState(XRNodeState node, ref XRState state)
        {
            // Unavailable values fall back to zero; rotation falls back to identity.
            if (!node.TryGetPosition(out state.pos))
                state.pos = Vector3.zero;
            if (!node.TryGetVelocity(out state.vel))
                state.vel = Vector3.zero;
            if (!node.TryGetAcceleration(out state.acc))
                state.acc = Vector3.zero;
            Quaternion rot = Quaternion.identity;
            node.TryGetRotation(out rot);
            state.rot = rot.eulerAngles;
        }

        void GetStateOpenVR(SteamVR_Input_Sources source, ref XRState state)
        {
            // This branch needs hmdEstimator to be non-null; Update checks that before asking for
            // the head.
            if (source == SteamVR_Input_Sources.Head)
            {
                state.pos = hmdEstimator.transform.localPosition;
                state.rot = hmdEstimator.transform.localRotation.eulerAngles;
                state.vel = hmdEstimator.GetVelocityEstimate();
                state.acc = hmdEstimator.GetAccelerationEstimate();
            }
            else
            {
                state.pos = poses[source].transform.localPosition;
                state.rot = poses[source].transform.localRotation.eulerAngles;
                state.vel = poses[source].GetVelocity();
                // SteamVR gives velocity only, so hand acceleration is derived from recent
                // velocity samples.
                accEstimators[source].AddSample(state.vel);
                // Example: after five samples whose velocity rises from 0 to 0.4 along y, with a
                // frame time of 0.01, the four differences sum to 0.4, giving 0.4 / (4 × 0.01) =
                // 10. The first call after a reset has one sample, takes no differences, and so
                // returns zero.
                state.acc = accEstimators[source].GetAcceleration();
            }
        }

        void GetStateXR(XRNode node, ref XRState state)
        {
            var device = InputDevices.GetDeviceAtXRNode(node);
            // Failed reads are not checked; the out values are used as returned.
            device.TryGetFeatureValue(CommonUsages.devicePosition, out state.pos);
            device.TryGetFeatureValue(CommonUsages.deviceVelocity, out state.vel);
            device.TryGetFeatureValue(CommonUsages.deviceAcceleration, out state.acc);
            Quaternion rot=Quaternion.identity;
            device.TryGetFeatureValue(CommonUsages.deviceRotation, out rot);
            state.rot = rot.eulerAngles;
        }

        /// <summary>
        /// Under any other runtime no pose is read, and the three fields keep their last values.
        /// </summary>
        void Update()
        {
            if(SettingManager.Ins.VrRuntime==(int)VRRuntime.OpenVR)
            {
                GetStateOpenVR(SteamVR_Input_Sources.LeftHand, ref leftHand);
                GetStateOpenVR(SteamVR_Input_Sources.RightHand, ref rightHand);
                // If no VelocityEstimator was found, the head is never updated under this runtime
                // and keeps its previous value.
                if (hmdEstimator != null)
                    GetStateOpenVR(SteamVR_Input_Sources.Head, ref head);
            }
            else if(SettingManager.Ins.VrRuntime == (int)VRRuntime.Oculus)
            {
                GetStateXR(XRNode.LeftHand, ref leftHand);
                GetStateXR(XRNode.RightHand, ref rightHand);
                GetStateXR(XRNode.Head, ref head);
            }
        }

        public void Process()
        {
            // Runs only off the main thread, and only while the engine is running; the script is
            // called from the engine side.
            if (UnityThreadHelper.IsMainThread() || !Engine.Ins.IsRunning)
                return;
            // The whole bit set is replaced by the script's return value for this pad index;
            // nothing from the previous State is kept.
            State = Engine3D.ScriptManager.Ins.RunInputProcess(PadIndex);
        }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }

        /// <summary>
        /// Any value other than 0, such as 1 or -1, selects the right hand.
        /// </summary>
        public Vector3 HandPos(int hand)
        {
            if (hand == 0)
            {
                return leftHand.pos;
            }
            else
            {
                return rightHand.pos;
            }
        }

        /// <summary>
        /// Returns the hand rotation as Euler angles in degrees, each in 0 to 360, as
        /// Quaternion.eulerAngles produces them.
        /// </summary>
        public Vector3 RotPos(int hand)
        {
            if (hand == 0)
            {
                return leftHand.rot;
            }
            else
            {
                return rightHand.rot;
            }
        }
    }
}
