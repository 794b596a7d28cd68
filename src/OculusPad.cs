/*
 * Exposes an input pad that is enabled only when the Oculus runtime is selected, and keeps
 * OVRManager in step with that choice. Process runs on the main thread each Update and publishes a
 * state of 0, so Pressed returns false for every button.
 */
using UnityEngine;
using DalvaRen.Utils;

namespace DalvaRen
{
    public class OculusPad : MonoBehaviour, INespad3D
    {
        public int State { get; private set; }
        const OVRInput.Controller Remote_Touch = (OVRInput.Controller)7;
        void Start()
        {
            if(SettingManager.Ins != null)
            {
                enabled = SettingManager.Ins.VrRuntime == (int)VRRuntime.Oculus;
                SettingManager.Ins.PropertyChanged += OnSettingChanged;
            }
        }

        void OnEnable()
        {
        }

        void OnDisable()
        {
        }

        void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args)
        {
            if (args.PropertyName == "VrRuntimeId")
            {
                // Switches enabled on the main thread from the new runtime setting, then makes
                // OVRManager follow the same flag.
                Misc.RunInMainThread(() =>
                {
                    if (SettingManager.Ins != null)
                    {
                        enabled = SettingManager.Ins.VrRuntime == (int)VRRuntime.Oculus;
                    }
                    if (OVRManager.instance != null)
                    {
                        OVRManager.instance.enabled = enabled;
                    }
                });               
            }
        }

        void Update()
        {
            Process();
        }

        public void Process()
        {
            if (!UnityThreadHelper.IsMainThread())
                return;
            int state = 0;

            this.State = state;
        }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }
    }
}
