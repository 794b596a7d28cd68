/*
 * Keeps this UI panel in front of the camera, at a distance and scale derived from the scene scale
 * and field of view, and recomputes both when the scene scale setting changes.
 */
using System.ComponentModel;

using UnityEngine;

namespace DalvaRen {

    using DalvaRen.Engine3D;
    using DalvaRen.Utils;

    public class UIContainer : MonoBehaviour {

        private Transform target;
        private float distance = 20;

        private void Start() {
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            target = GameObject.FindObjectOfType<CameraControl>().transform;

            Process();
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(SettingManager.SceneScaleId)) {
                Misc.RunInMainThread(() => {
                    Process();
                } );
            }
        }

        private void Process() {
            float scale = Video3D.Ins.SceneScale * 0.5f;
            // 0.017453292 converts degrees to radians; with a 60 degree field of view and scene
            // scale 1, 120 / atan(0.5236) * 0.5 comes to about 124.
            distance = 120 / Mathf.Atan(0.017453292f * Camera.main.fieldOfView / 2) * scale;
            transform.localScale = new Vector3(scale, scale, scale);
        }

        private void LateUpdate() {
            transform.rotation = target.rotation;
            transform.position = target.position + transform.forward * distance;
        }

    }

}
