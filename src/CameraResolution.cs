/*
 * Each frame, when the window size differs from the last recorded one, records it and reapplies it
 * as the resolution, keeping fullscreen state; the zero-sized start applies it once.
 */
using UnityEngine;

namespace DalvaRen
{
    public class CameraResolution : MonoBehaviour
    {
        Rect screenRect;

        void Update()
        {
            if (screenRect.width != Screen.width || screenRect.height != Screen.height)
            {
                screenRect.width = Screen.width;
                screenRect.height = Screen.height;
                Screen.SetResolution((int)screenRect.width, (int)screenRect.height, Screen.fullScreen);
            }
        }
    }
}
