/*
 * Lets the gamepad page a Scrollbar. Start binds back and forward to the d-pad buttons that match
 * the bar's direction. Update then moves the value by one handle size per press, clamped to 0–1.
 */
using DalvaRen.Engine3D;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    [RequireComponent(typeof(Scrollbar))]
    public class ScrollbarControl : MonoBehaviour
    {
        private Scrollbar scrollbar;
        private System.Func<bool> backKey;
        private System.Func<bool> forwardKey;

        void Start()
        {
            scrollbar = GetComponent<Scrollbar>();
            if (scrollbar.direction == Scrollbar.Direction.LeftToRight)
            {
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.LEFT);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.RIGHT);
            }
            else if (scrollbar.direction == Scrollbar.Direction.RightToLeft)
            {
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.RIGHT);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.LEFT);
            }
            else if (scrollbar.direction == Scrollbar.Direction.TopToBottom)
            {
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.UP);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.DOWN);
            }
            else
            {
                // The remaining case is BottomToTop: down moves back and up moves forward.
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.DOWN);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.UP);
            }
        }

        void Update()
        {
            if (backKey())
            {
                // The step is the handle size. With size 0.25 at value 0.1, the result is max(0,
                // -0.15) = 0. If both buttons are pressed, back wins.
                scrollbar.value = Mathf.Max(0, scrollbar.value - scrollbar.size);
            }
            else if (forwardKey())
            {
                scrollbar.value = Mathf.Min(1, scrollbar.value + scrollbar.size);
            }
        }
    }
}
