/*
 * Renders a small screenshot from the main camera's viewpoint with a replacement shader into a
 * 256x192 texture. Awake attaches the render texture to a disabled camera. Capture, run as a
 * coroutine, waits for the end of the frame, copies the main camera's pose and field of view,
 * renders once and reads the pixels into the caller's texture.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen
{
    [RequireComponent(typeof(Camera))]
    public class ScreenRecorder : MonoBehaviour
    {
        public const int SizeX = 256;
        public const int SizeY = 192;

        Camera cam;
        /// <summary>
        /// Static, so it is shared by all recorders, and the newest Awake's texture is the one in
        /// use.
        /// </summary>
        static RenderTexture renderTex;
        public Shader shader;

        private void Awake()
        {
            cam = GetComponent<Camera>();
            // A texture left by an earlier recorder is released before the field takes the new one.
            if (renderTex != null)
                renderTex.Release();
            renderTex = new RenderTexture(SizeX, SizeY, 24, RenderTextureFormat.ARGB32);
            renderTex.Create();
            cam.targetTexture = renderTex;
            cam.enabled = false;
        }

        /// <summary>
        /// Must be started with StartCoroutine; ss must be at least 256x192.
        /// </summary>
        public IEnumerator Capture(Texture2D ss)
        {
            yield return new WaitForEndOfFrame();
            Camera main = Camera.main;
            RenderTexture activeRenderTexture = RenderTexture.active;
            try
            {
                //cam enabled is false, active it manually
                RenderTexture.active = cam.targetTexture;

                cam.backgroundColor = main.backgroundColor;
                cam.transform.position = main.transform.position;
                cam.transform.rotation = main.transform.rotation;
                cam.fieldOfView = main.fieldOfView;

                // With an empty replacement tag, every object is rendered with shader.
                cam.RenderWithShader(shader, string.Empty);
                ss.ReadPixels(new Rect(0, 0, SizeX, SizeY), 0, 0);
                ss.Apply();
            }
            finally
            {
                // Restores the previous active render texture even if rendering or reading throws.
                RenderTexture.active = activeRenderTexture;
            }
        }
    }
}
