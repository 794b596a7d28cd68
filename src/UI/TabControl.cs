/*
 * Cycles a UIWidgets Tabs component with the gamepad. Start maps back and forward to left and
 * right when horizontal, and to up and down otherwise. Update selects the previous or next tab
 * with wraparound, but only while Tabs is enabled and neither gamepad 0 nor gamepad 1 is listening
 * for a binding.
 */
using UnityEngine;
using UIWidgets;

namespace DalvaRen.UI
{
    [RequireComponent(typeof(Tabs))]
    public class TabControl : MonoBehaviour
    {
        private Tabs tabMenu;
        public bool horizontal = false;
        private System.Func<bool> backKey;
        private System.Func<bool> forwardKey;

        void Start()
        {
            tabMenu = GetComponent<Tabs>();
            if (this.horizontal)
            {
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.LEFT);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.RIGHT);
            }
            else
            {
                backKey = () => ExtGamepad.Ins.ButtonDown(NesButton.UP);
                forwardKey = () => ExtGamepad.Ins.ButtonDown(NesButton.DOWN);
            }
        }

        /// <summary>
        /// The getter finds the selected tab by reference and returns -1 if none matches. The
        /// setter ignores indexes out of range and selects by tab name.
        /// </summary>
        int CurrentIndex
        {
            get
            {
                for (int i = 0; i < tabMenu.TabObjects.Length; i++)
                {
                    if (tabMenu.TabObjects[i] == tabMenu.SelectedTab)
                    {
                        return i;
                    }
                }
                return -1;
            }
            set
            {
                if (value >= 0 && value < tabMenu.TabObjects.Length)
                {
                    tabMenu.SelectTab(tabMenu.TabObjects[value].Name);
                }
            }
        }

        private int Count { get => tabMenu.TabObjects.Length; }

        void Update()
        {
            if (tabMenu.enabled && !Gamepads.Ins[0].IsListeningForBinding && !Gamepads.Ins[1].IsListeningForBinding)
            {
                if (backKey())
                {
                    // Count is added before subtracting so the left side never goes below zero.
                    // With 4 tabs, going back from 0 gives (0+4-1)%4 = 3.
                    CurrentIndex = (CurrentIndex + Count - 1) % Count;
                }
                else if (forwardKey())
                {
                    CurrentIndex = (CurrentIndex + 1) % Count;
                }
            }
        }
    }
}
