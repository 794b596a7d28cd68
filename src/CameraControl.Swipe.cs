using HedgehogTeam.EasyTouch;
using UnityEngine;

namespace DalvaRen
{
    public partial class CameraControl
    {
        /// <summary>
        /// Degrees of camera rotation per pixel of swipe (or mouse drag).
        /// </summary>
        const float swipeSpeed = 0.2f;

        /// <summary>
        /// A swipe turns the camera around its target, under the same conditions as a pinch zoom;
        /// with Shift held the swipe draws the UI's selection box instead.
        /// </summary>
        public void On_Swipe(Gesture gesture)
        {
            if (VrRuntime == (int)VRRuntime.None && !gesture.isOverGui && Engine.Ins.IsRunning &&
                !Input.GetKey(KeyCode.LeftShift) && !Input.GetKey(KeyCode.RightShift))
            {
                Rot.y += gesture.deltaPosition.x * swipeSpeed;
                Rot.x -= gesture.deltaPosition.y * swipeSpeed;
            }
        }
    }
}
