/*
 * Plays emulator audio by filling Unity's audio filter buffer from the emulator engine and padding
 * the rest with silence. Volume follows the volume setting. A view change fades the sound in while
 * the engine is running and out otherwise.
 */
using System.ComponentModel;
using System.Collections;

using UnityEngine;

namespace DalvaRen {

    using DalvaRen.UI;
    using DalvaRen.Utils;

    [RequireComponent( typeof(AudioSource) )]
    public class Speaker : MonoBehaviour {

        public Emulator emu;
        public bool enable { get; set; }

        // unity ---------------------------------------------------------------------------+

        private AudioSource source;

        private void Start() {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            VRUIController.onViewChange += OnRuntimeChanged;
            source.volume = SettingManager.Ins.Volume;
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs arg) {
            if(arg.PropertyName == nameof(SettingManager.VolumeId)) {
                Misc.RunInMainThread(()=> {
                    source.volume = SettingManager.Ins.Volume;
				} );
			}
		}

        private void Awake() {
            // Audio plays from the AudioSource created here. Looping playback keeps
            // OnAudioFilterRead being called.
            source = gameObject.AddComponent<AudioSource>();
            source.loop = true;
            source.Play();
        }

        /// <summary>
        /// Unity calls this on the audio thread. ReadAudioData returns how many samples it wrote
        /// and is told whether there is more than one channel, and the rest of the buffer is zeroed
        /// so a null engine or a short read plays as silence.
        /// </summary>
        private void OnAudioFilterRead(float[] data, int channels) {

            int count = 0;
            if(emu.engine != null) {
                count = emu.engine.ReadAudioData(data, channels > 1);
            }
            for(int i = count; i < data.Length; i++) {
                data[i] = 0;
            }

        }

        // Coroutines ----------------------------------------------------------------------+

        private IEnumerator FadeOut() {
            // Each frame moves the volume by 1/200 of the setting, so a full fade lasts about 200
            // frames; with volume 1 the step is 0.005.
            float step = SettingManager.Ins.Volume / 200;

            while(source.volume > 0) {
                source.volume = Mathf.Max(source.volume - step, 0);
                yield return null;
            }
        }

        private IEnumerator FadeIn() {
            float step = SettingManager.Ins.Volume / 200;

            while(source.volume < SettingManager.Ins.Volume) {
                source.volume = Mathf.Min(source.volume + step, SettingManager.Ins.Volume);
                yield return null;
            }
        }

        private void OnRuntimeChanged() {
            Misc.RunInMainThread(() => {
                if(Engine.Ins.IsRunning) {
                    // Running fades are stopped first so an earlier fade cannot pull the volume
                    // back the other way.
                    StopAllCoroutines();
                    StartCoroutine(FadeIn());
                } else {
                    StopAllCoroutines();
                    StartCoroutine(FadeOut());
                }
            } );
        }

    }

}
