/*
 * Reads SteamVR actions into a bitmask pad state. Enabling the component activates the action set
 * and registers the pad with gamepad 0; disabling removes it and deactivates the set. Each Update
 * on the main thread polls every action from any input source and rebuilds State from zero, so a
 * released action clears its bit on the next frame.
 */
using UnityEngine;
using Valve.VR;

namespace DalvaRen
{
    public class OpenVRPad : MonoBehaviour, INespad3D
    {
        public SteamVR_ActionSet actionSetEnable;
        public int State { get; private set; }
        float bound;
        void Start()
        {
            bound = 0.34f;
        }
        void OnEnable()
        {
            // The action set must be active for the dalvaren actions below to report state.
            actionSetEnable?.Activate(SteamVR_Input_Sources.Any, 0, false);
            // Registers only with gamepad 0.
            Gamepads.Ins[0].AddPad(this);
        }

        void OnDisable()
        {
            Gamepads.Ins[0].RemovePad(this);
            actionSetEnable?.Deactivate(SteamVR_Input_Sources.Any);
        }

        void Update()
        {
            Process();
        }

        public void Process()
        {
            if (!UnityThreadHelper.IsMainThread())
                return;
            // Bits 0 to 7 are A, B, Select, Start, Up, Down, Left and Right; bits 8 to 18 carry
            // zoom, rotation, menu, rollback, fast forward and quick save and load. Holding A and
            // Start, for example, gives 1 | 8 = 9.
            int state = 0;
            if (SteamVR_Actions.dalvaren_Left.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 6;
            if (SteamVR_Actions.dalvaren_Right.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 7;
            if (SteamVR_Actions.dalvaren_Up.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 4;
            if (SteamVR_Actions.dalvaren_Down.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 5;
            if (SteamVR_Actions.dalvaren_A.GetState(SteamVR_Input_Sources.Any))
                state |= 1;
            if (SteamVR_Actions.dalvaren_B.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 1;
            if (SteamVR_Actions.dalvaren_Start.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 3;
            if (SteamVR_Actions.dalvaren_Select.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 2;
            if (SteamVR_Actions.dalvaren_RotLeft.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 10;
            if (SteamVR_Actions.dalvaren_RotRight.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 11;
            if (SteamVR_Actions.dalvaren_RotUp.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 12;
            if (SteamVR_Actions.dalvaren_RotDown.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 13;
            if (SteamVR_Actions.dalvaren_ZoomOut.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 9;
            if (SteamVR_Actions.dalvaren_ZoomIn.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 8;
            if (SteamVR_Actions.dalvaren_RollBack.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 15;
            if (SteamVR_Actions.dalvaren_FastForward.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 16;
            if (SteamVR_Actions.dalvaren_QuickSave.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 17;
            if (SteamVR_Actions.dalvaren_QuickLoad.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 18;
            if (SteamVR_Actions.dalvaren_Menu.GetState(SteamVR_Input_Sources.Any))
                state |= 1 << 14;
            this.State = state;
        }

        public bool Pressed(NesButton button)
        {
            return (State & (int)button) != 0;
        }
    }
}
