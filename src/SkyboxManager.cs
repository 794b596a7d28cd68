/*
 * Chooses which of the two skybox components is active from the settings, gives its material to
 * RenderSettings, and switches the main camera between skybox and solid-color clearing. Start
 * builds the candidate list and applies the current setting. A later skybox id change is reapplied
 * through Misc.RunInMainThread, and a VR runtime change reapplies it after 0.2 seconds. While a
 * skybox is selected, its Refresh runs every frame.
 */
using System.Collections;
using System.ComponentModel;
using System.Collections.Generic;

using UnityEngine;

using DalvaRen.Engine3D;
using DalvaRen.Utils;

namespace DalvaRen {

    public class SkyboxManager : MonoBehaviour {

        private List<SkyboxWrapper> skyboxList;
        private SkyboxWrapper skybox;

        private void Start() {
            skyboxList = new List<SkyboxWrapper>();
            // List order fixes the mapping of the 1-based Skybox setting: 1 is the low-poly skybox
            // and 2 the nebula one, and any other value makes the lookup throw.
            skyboxList.Add(GetComponent<SkyboxLowPoly>());
            skyboxList.Add(GetComponent<SkyboxNebulaOne>());
            UpdateSkybox();

            SettingManager.Ins.PropertyChanged += OnSettingChanged;
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(SettingManager.SkyboxId)) {
                Misc.RunInMainThread(() => {
                    UpdateSkybox();
                } );
            } else if(args.PropertyName == nameof(SettingManager.VrRuntimeId)) {
                Misc.RunInMainThread(() => {
                    StartCoroutine(ChangeCamera());
                } );
            }
        }

        private void UpdateSkybox() {
            // Set skybox
            Camera cam = Camera.main;
            // With no active, enabled main camera nothing changes, and the current choice is not
            // applied until UpdateSkybox runs again.
            if(cam?.isActiveAndEnabled != true) return;

            RenderSettings.ambientIntensity = 0.3f;
            if(SettingManager.Ins.SkyboxEnable) {
                skybox = skyboxList[SettingManager.Ins.Skybox - 1];
                RenderSettings.skybox = skybox.skybox;
                foreach(SkyboxWrapper sw in skyboxList) {
                    // Enable skybox renderer error fix
                    if(sw == skybox) {
                        sw.Enable = true;
                    } else {
                        sw.Enable = false;
                    }
                }

                cam.clearFlags = CameraClearFlags.Skybox;
            } else {
                skybox = null;
                RenderSettings.skybox = null;
                foreach(SkyboxWrapper sw in skyboxList) {
                    sw.Enable = false;
                }

                cam.clearFlags = CameraClearFlags.SolidColor;
            }
        }

        private void Update() {
            skybox?.Refresh();
        }

        private IEnumerator ChangeCamera() {
            yield return new WaitForSeconds(0.2f);

            UpdateSkybox();
        }

        // -------------------------------------------------------------------------+

    }

}
