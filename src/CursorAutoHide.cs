/*
 * Hides the mouse cursor once the pointer stays still while the engine runs, and shows it again on
 * any movement. Start caches the engine and the first axis readings, then polls
 * MouseVisibilityControl every RATE seconds. Disabling, destroying or quitting always restores the
 * cursor.
 */
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen
{
    public class CursorAutoHide : MonoBehaviour
    {
        Engine engine;
        const float RATE = 0.1f;
        /// <summary>
        /// Number of still ticks before the cursor hides: 20 ticks of 0.1 s each is 2 seconds
        /// without movement.
        /// </summary>
        readonly int threshold = 20;
        const int CYCLE = 2;
        float x, y;
        float nx, ny;
        int count;

        void Start()
        {
            engine = Emulator.Ins.engine;
            x = Input.GetAxis("mouse x");
            y = Input.GetAxis("mouse y");
            count = 0;
            InvokeRepeating("MouseVisibilityControl", RATE, RATE);
        }
        private void OnDisable()
        {
            Cursor.visible = true;
        }
        private void OnDestroy()
        {
            Cursor.visible = true;
        }
        private void OnApplicationQuit()
        {
            Cursor.visible = true;
        }
        void MouseVisibilityControl()
        {
            // While the engine is stopped, the cursor stays visible and the idle count starts
            // again.
            if (!engine.IsRunning)
            {
                Cursor.visible = true;
                count = 0;
                return;
            }
            nx = Input.GetAxis("mouse x");
            ny = Input.GetAxis("mouse y");
            if (x != nx || y != ny)
            {
                x = nx;
                y = ny;
                count = 0;
                Cursor.visible = true;
            }
            else
            {
                if (Cursor.visible)
                {
                    if (++count >= threshold)
                        Cursor.visible = false;
                }
            }
        }
    }
}
