// Stand-in for the EasyTouch asset (HedgehogTeam.EasyTouch) and EasyTouch Controls' ETCInput: an EasyTouch
// component turns the pointer stand-in's presses into simple taps (On_SimpleTap); no swipe, pinch or long tap
// comes from a click-only pointer, and there are no on-screen controls, so ETCInput reports nothing pressed.
using UnityEngine;
using UnityEngine.EventSystems;

namespace HedgehogTeam.EasyTouch
{
    public class Gesture
    {
        public int fingerIndex;
        public Vector2 position;
        public Vector2 startPosition;
        public Vector2 deltaPosition;
        public Vector2 swipeVector;
        public float actionTime;
        public float deltaPinch;
        public float twistAngle;
        public bool isOverGui;
        public GameObject pickedObject;
    }

    public class EasyTouch : MonoBehaviour
    {
        public delegate void TouchHandler(Gesture gesture);
        public static event TouchHandler On_SimpleTap;
        public static event TouchHandler On_LongTapEnd;
        public static event TouchHandler On_SwipeStart;
        public static event TouchHandler On_Swipe;
        public static event TouchHandler On_SwipeEnd;
        public static event TouchHandler On_Pinch;

        private void Update()
        {
            if (Input.GetMouseButtonUp(0) || Input.GetMouseButtonDown(0))
            {
                Vector2 pos = Input.mousePosition;
                var es = EventSystem.current;
                On_SimpleTap?.Invoke(new Gesture { position = pos, startPosition = pos, actionTime = Time.deltaTime, isOverGui = es != null && es.IsPointerOverGameObject() });
            }
        }
    }
}

public static class ETCInput
{
    public static bool GetButton(string buttonName) { return false; }
    public static bool GetAxisPressedUp(string axisName) { return false; }
    public static bool GetAxisPressedDown(string axisName) { return false; }
    public static bool GetAxisPressedLeft(string axisName) { return false; }
    public static bool GetAxisPressedRight(string axisName) { return false; }
}
