/*
 * Adapts the low-poly skybox controller to the SkyboxWrapper interface and tints its gradient from
 * the current palette.
 */
using UnityEngine;
using Borodar.FarlandSkies.LowPoly;

namespace DalvaRen {

    public interface SkyboxWrapper {

        Material skybox { get; }
        bool Enable { set; }
        void Refresh();

    }

    public class SkyboxLowPoly : SkyboxController, SkyboxWrapper {

        // Skybox --------------------------------------------------------------------------+

        public Material skybox {
            get { return SkyboxMaterial; }
        }

        public bool Enable {
            set { enabled = value; }
        }

        // Runtime -------------------------------------------------------------------------+

        private void Awake() {

        }

        public void Refresh() {
            MiddleColor = Engine3D.PaletteManager.FrameColor(0);
            // Bottom and top are 60% and 140% of the middle frame color, and Color multiplication
            // scales alpha as well.
            BottomColor = MiddleColor * 0.6f;
            TopColor = MiddleColor * 1.4f;

            // Stars go fully transparent when the middle color is bright; for example, grayscale
            // 0.5 gives alpha 0 and 0.3 gives alpha 1.
            int starsAlpha = MiddleColor.grayscale > 0.4f ? 0 : 1;
            StarsTint = new Color(StarsTint.r, StarsTint.g, StarsTint.b, starsAlpha);
        }

    }

}
