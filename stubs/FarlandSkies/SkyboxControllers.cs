// Stand-in for the Farland Skies assets' SkyboxController components (LowPoly, NebulaOne): they keep the sky's colors
// and material (set by the scene's host); nothing is drawn.
using UnityEngine;

namespace Borodar.FarlandSkies.LowPoly
{
    public class SkyboxController : MonoBehaviour
    {
        public Material SkyboxMaterial { get; set; }
        public Color TopColor { get; set; } = Color.white;
        public Color MiddleColor { get; set; } = Color.gray;
        public Color BottomColor { get; set; } = Color.black;
        public Color StarsTint { get; set; } = Color.white;
    }
}

namespace Borodar.FarlandSkies.NebulaOne
{
    public class SkyboxController : MonoBehaviour
    {
        public Material SkyboxMaterial { get; set; }
        public Color BackgroundColor { get; set; } = Color.black;
        public Color AmbientTint { get; set; } = Color.gray;
        public Color StarsTint { get; set; } = Color.white;
        public float StarsBrightnessMin { get; set; }
        public float StarsBrightnessMax { get; set; } = 1f;
        public Color BasementTint { get; set; } = Color.white;
        public Color RipplesTint1 { get; set; } = Color.white;
        public Color RipplesTint2 { get; set; } = Color.white;
    }
}
