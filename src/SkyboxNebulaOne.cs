/*
 * Adapts the nebula skybox controller to SkyboxWrapper and, on each Refresh, derives its
 * background, stars, basement and ripple tints from palette frame colors 0 to 3.
 */
using UnityEngine;
using Borodar.FarlandSkies.NebulaOne;

using DalvaRen.Engine3D;

namespace DalvaRen {

    public class SkyboxNebulaOne : SkyboxController, SkyboxWrapper {

        // skybox --------------------------------------------------------------------------+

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
            BackgroundColor = PaletteManager.FrameColor(0);
            AmbientTint = BackgroundColor;

            // Darkness maps background grayscale to a byte alpha. Grayscale 0.2 gives 204, which
            // becomes the stars' alpha, and 204 divided by 4 (51) becomes the basement's.
            float darkness = (1f - BackgroundColor.grayscale)*255f;

            // A background brighter than 0.4 grayscale hides the stars entirely, while a darker
            // one shows them in half-intensity frame color 1.
            if(BackgroundColor.grayscale > 0.4f) {
                StarsTint = Color.clear;
                StarsBrightnessMin = 1.0f;
                StarsBrightnessMax = 1.0f;
            } else {
                Color32 cl = PaletteManager.FrameColor(1) / 2f;
                StarsTint = new Color32(cl.r, cl.g, cl.b, (byte)darkness);
                StarsBrightnessMin = 0.0f;
                StarsBrightnessMax = 1.0f;
            }

            Color32 cr = (PaletteManager.FrameColor(2) + PaletteManager.FrameColor(3)) / 2f;
            BasementTint = new Color32(cr.r, cr.g, cr.b, (byte)(darkness / 4));

            cr = PaletteManager.FrameColor(2);
            // The ripples get a nearly transparent alpha of 5 out of 255.
            cr = new Color32(cr.r, cr.g, cr.b, 5);
            RipplesTint1 = cr;

            cr = PaletteManager.FrameColor(3);
            cr = new Color32(cr.r, cr.g, cr.b, 5);
            RipplesTint2 = cr;
        }

    }

}
