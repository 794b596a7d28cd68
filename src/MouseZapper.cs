/*
 * Turns the mouse into a light-gun input while no VR runtime is selected. Each Update, while the
 * engine runs and the zapper is enabled, Process casts a ray from the main camera through the
 * cursor onto a plane at depth Offset.z and stores the hit, shifted by Offset, as a screen
 * position with y flipped against 240. The button state is written and read through Interlocked so
 * other threads see whole values.
 */
using DalvaRen.Utils;
using System.Threading;
using UnityEngine;

namespace DalvaRen
{
    public class MouseZapper : MonoBehaviour, IZapper, INespad3D
    {
        Plane screenPlane;
        int state;

        public PVector3 Offset { get; private set; } = new PVector3();

        public static MouseZapper Ins;
        public int State
        {
            get
            {
                // A compare-exchange with 0 gives an atomic read across the main and engine
                // threads, without writing an older value back.
                return Interlocked.CompareExchange(ref state, 0, 0);
            }
            private set
            {
                Interlocked.Exchange(ref state, value);
            }
        }
        public Vector2 Pos { get; private set; }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }

        public void Process()
        {
            // Camera and Input are used only on the main thread, so a call from another thread
            // leaves state and position unchanged.
            if (UnityThreadHelper.IsMainThread())
            {
                int state = 0;
                float distance = 0;
                screenPlane = new Plane(new Vector3(0f, 0f, -1f), Offset.z);
                Ray wallRay = Camera.main.ScreenPointToRay(Input.mousePosition);
                if (screenPlane.Raycast(wallRay, out distance))
                {
                    Vector2 worldPoint = (Vector2)(wallRay.GetPoint(distance) - Offset);

                    // Example: a hit at y 40 after the offset gives Pos.y 200, so y grows
                    // downward.
                    Pos = new Vector2(worldPoint.x, 240 - worldPoint.y);
                }
                // Bit 4 is set while the right mouse button is up and cleared while it is held.
                if (!Input.GetMouseButton(1))
                {
                    state |= 1 << 4;
                }
                State = state;
            }
        }

        public void GetMousePos(ref int x, ref int y)
        {
            x = (int)Pos.x; y = (int)Pos.y;
        }

        void Awake()
        {
            Ins = this;
        }

        public void CheckEnable()
        {
            enabled = SettingManager.Ins.VrRuntime == (int)VRRuntime.None;
            if(enabled)
                Gamepads.Ins.Zapper = this;
        }

        public void Update()
        {
            if (Engine.Ins.IsRunning && SettingManager.Ins.ZapperEnable)
            {
                Process();
            }
        }
    }
}
