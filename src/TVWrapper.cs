/*
 * Builds a TV frame around the emulator screen from five panel renderers and shows one of several
 * TV models chosen by a setting. Start gives every panel the same material, activates the chosen
 * TV, and caches the parent of the first TV as the screen container. Setup runs every frame, so
 * values from SetSize, SetClipping or the inspector take effect on the next frame. Clipping trims
 * the 256 by 240 screen on each side, and the container is scaled and shifted to match.
 */
using System.ComponentModel;
using UnityEngine;
using DalvaRen.Engine3D;
using DalvaRen.Utils;

namespace DalvaRen {

    public class TVWrapper : MonoBehaviour {

        public MeshRenderer[] panels;
        public Material tvMal;
        public Vector3 tvSize;
        /// <summary>
        /// Indexed as Setup uses them: 0 left, 1 the panel labeled Up, 2 right, 3 the panel labeled
        /// Down, and 4 the front panel's depth. Clipping uses indexes 0 to 3 the same way.
        /// </summary>
        public float[] padding;
        public Vector4 clipping;

        public GameObject[] tvs;

        // Start is called before the first frame update
        void Start() {
            foreach(MeshRenderer mr in panels) {
                mr.sharedMaterial = tvMal;
            }

            UpdateTV();
            SettingManager.Ins.PropertyChanged += OnSettingChanged;
            tvContainer = tvs[0].transform.parent;
        }

        private void OnSettingChanged(object sender, PropertyChangedEventArgs args) {
            if(args.PropertyName == nameof(SettingManager.TVBoxId)) {
                UpdateTV();
            }
        }

        public void SetSize(Vector3 size) {
            tvSize = size;
        }

        public void SetClipping(Vector4 clip) {
            clipping = clip;
        }

        public void SetColor(Color color) {
            // This writes to the one material that all panels share, so the whole frame changes
            // color.
            tvMal.color = color;
        }

        // Runtime -------------------------------------------------------------------------+

        private void UpdateTV() {
            // TVBox is 1-based, so a value of 2 activates tvs[1] and a value of 0 hides every TV.
            int index = SettingManager.Ins.TVBox;
            for(int i=0; i<tvs.Length; i++) {
                tvs[i].SetActive(i + 1 == index);
            }
        }

        private const float WIDTH = 256;
        private const float HEIGHT = 240;

        private Transform tvContainer;

        private void Setup() {
            Transform t;

            // Front
            t = panels[4].transform;
            t.localPosition = new Vector3(0, 0, tvSize.z + padding[4] / 2);
            t.localScale = new Vector3(tvSize.x, tvSize.y, padding[4]);

            // Left
            t = panels[0].transform;
            t.localPosition = new Vector3(-tvSize.x / 2 - (padding[0] - clipping[0]) / 2, (clipping[1] - clipping[3]) / 2, tvSize.z / 2);
            t.localScale = new Vector3(tvSize.z, tvSize.y - (clipping[1] + clipping[3]) + (padding[1] + padding[3]), padding[0] + clipping[0]);

            // Right
            t = panels[2].transform;
            t.localPosition = new Vector3(tvSize.x / 2 + (padding[2] - clipping[2]) / 2, (clipping[1] - clipping[3]) / 2, tvSize.z / 2);
            t.localScale = new Vector3(tvSize.z, tvSize.y - (clipping[1] + clipping[3]) + (padding[1] + padding[3]), padding[2] + clipping[2]);

            // Up
            t = panels[1].transform;
            t.localPosition = new Vector3((padding[2] - padding[0]) / 2, -tvSize.y / 2 - (padding[1] - clipping[1]) / 2, tvSize.z / 2);
            t.localScale = new Vector3(tvSize.x + (padding[0] + padding[2]), tvSize.z, padding[1] + clipping[1]);

            // Down
            t = panels[3].transform;
            t.localPosition = new Vector3((padding[2] - padding[0]) / 2, tvSize.y / 2 + (padding[3] - clipping[3]) / 2, tvSize.z / 2);
            t.localScale = new Vector3(tvSize.x + (padding[0] + padding[2]), tvSize.z, padding[3] + clipping[3]);

            // TVContainer Scale
            Vector3 scale = tvContainer.localScale;
            // For example, clipping of 8 on both left and right gives scale.x = 240 / 256 =
            // 0.9375.
            scale.x = (WIDTH - clipping[0] - clipping[2]) / WIDTH;
            scale.y = (HEIGHT - clipping[1] - clipping[3]) / HEIGHT;
            tvContainer.localScale = scale;

            // TVContainer Pos
            Vector3 pos = tvContainer.localPosition;
            // The shift is the clipping difference as a fraction of screen size; 16 left and 0
            // right gives pos.x = 0.0625.
            pos.x = (clipping[0] - clipping[2]) / WIDTH;
            pos.y = (clipping[1] - clipping[3]) / HEIGHT;
            tvContainer.localPosition = pos;
        }

        // Update is called once per frame
        void Update() {
            Setup();
        }
    }

}
