/*
 * Exposes on-screen touch controls as a pad for the first gamepad slot. Process reads the ETCInput
 * axes and buttons into a NES button bitmask, and Pressed tests bits of the last mask built. The
 * canvas is shown only while the engine is running.
 */
using UnityEngine;
using DalvaRen.Engine3D;

namespace DalvaRen {

    [RequireComponent( typeof(Canvas) )]
    public class Touchpad : MonoBehaviour, INespad3D {

        public int State { get; private set; } = 0;

        public bool Pressed(NesButton button) {
            return (State & (int)button) != 0;
        }

        public void Process() {
            // The mask starts empty on each call, so a released control clears its bit; with A and
            // Start held, State becomes A | START.
            int state = 0;
            if(ETCInput.GetAxisPressedUp("Ver")) {
                state |= (int)NesButton.UP;
            }
            if(ETCInput.GetAxisPressedDown("Ver")) {
                state |= (int)NesButton.DOWN;
            }
            if(ETCInput.GetAxisPressedLeft("Hor")) {
                state |= (int)NesButton.LEFT;
            }
            if(ETCInput.GetAxisPressedRight("Hor")) {
                state |= (int)NesButton.RIGHT;
            }
            if(ETCInput.GetButton("A")) {
                state |= (int)NesButton.A;
            }
            if(ETCInput.GetButton("B")) {
                state |= (int)NesButton.B;
            }
            if(ETCInput.GetButton("Select")) {
                state |= (int)NesButton.SELECT;
            }
            if(ETCInput.GetButton("Start")) {
                state |= (int)NesButton.START;
            }
            State = state;
        }

        private Canvas canvas;

        private void Update() {
            canvas.enabled = Engine.Ins.IsRunning;
        }

        private void Start() {
            Gamepads.Ins[0].AddPad(this);
            canvas = GetComponent<Canvas>();
        }

    }

}
