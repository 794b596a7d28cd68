/*
 * Merges the two player gamepads into one input source and derives edge and timing events from
 * them. Process, run each Update, copies the previous states into oldState, reads pads 0 and 1
 * into slots 0 and 1, and ORs them into slot 2, which the overloads without an index use. For each
 * newly pressed button it records Time.time per slot in startTime, and the hold, long-press and
 * short-press checks measure against those times.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen
{
    public class ExtGamepad : MonoBehaviour, INespad3D
    {
        /// <summary>
        /// Slots 0 and 1 hold each pad's bits and slot 2 their union; oldState keeps the previous
        /// frame's copy for edge detection.
        /// </summary>
        int[] currentState = new int[3];
        int[] oldState = new int[3];
        readonly Dictionary<NesButton, float[]> startTime = new Dictionary<NesButton, float[]>();
        readonly List<NesButton> buttons = new List<NesButton>();
        const float LongPressPeriod = 0.3f;
        const float HoldPeriod = 0.1f;
        const int DefIndex = 2;
        public int State => currentState[DefIndex];

        public static ExtGamepad Ins;

        public int this[int index]
        {
            get
            {
                // Index -1 selects the merged slot 2.
                if (index == -1)
                    return State;
                return currentState[index];
            }
        }

        void Awake()
        {
            Ins = this;
            foreach (NesButton button in System.Enum.GetValues(typeof(NesButton)))
            {
                buttons.Add(button);
            }
        }

        void Start()
        {
            foreach (NesButton button in buttons)
            {
                startTime[button] = new float[3];
                // float.MaxValue marks a button never pressed, so Time.time minus it is hugely
                // negative and no hold or long press is reported before a first press.
                startTime[button][0] = startTime[button][1]
                    = startTime[button][2] = float.MaxValue;
            }
        }

        public void Process()
        {
            oldState[0] = currentState[0];
            oldState[1] = currentState[1];
            oldState[2] = currentState[2];
            currentState[0] = Gamepads.Ins[0].State;
            currentState[1] = Gamepads.Ins[1].State;
            // Example: pad 0 with bit 1 and pad 1 with bit 2 give 3 in slot 2, so either player's
            // press counts in the merged slot.
            currentState[2] = currentState[0] | currentState[1];

            foreach (NesButton button in buttons)
            {
                var time = startTime[button];
                for (int i = 0; i < 3; i++)
                {
                    if (ButtonDown(button, i))
                    {
                        time[i] = Time.time;
                    }
                }
            }
        }

        public void Update()
        {
            Process();
        }

        public bool Pressed(NesButton b, int index)
        {
            return (currentState[index] & (int)b) > 0;
        }

        public bool ButtonHold(NesButton b, int index)
        {
            // True while the button is down and more than 0.1 seconds have passed since the press
            // that started it.
            return ButtonPressed(currentState[index], b) && (Time.time - startTime[b][index] > HoldPeriod);
        }

        public bool ButtonDown(NesButton b, int index)
        {
            return !ButtonPressed(oldState[index], b) && ButtonPressed(currentState[index], b);
        }

        public bool ButtonUp(NesButton b, int index)
        {
            return ButtonPressed(oldState[index], b) && !ButtonPressed(currentState[index], b);
        }

        public bool ButtonLongPress(NesButton b, int index)
        {
            // Checked on release: a press held longer than 0.3 seconds is long, a shorter one is a
            // plain press, and exactly 0.3 matches neither.
            return ButtonUp(b, index) && (Time.time - startTime[b][index] > LongPressPeriod);
        }

        public bool ButtonPress(NesButton b, int index)
        {
            return ButtonUp(b, index) && (Time.time - startTime[b][index] < LongPressPeriod);
        }

        static bool ButtonPressed(int state, NesButton b)
        {
            return (state & (int)b) > 0;
        }

        public bool Pressed(NesButton b)
        {
            return (currentState[DefIndex] & (int)b) > 0;
        }

        public bool ButtonHold(NesButton b)
        {
            return ButtonHold(b, DefIndex);
        }

        public bool ButtonDown(NesButton b)
        {
            return ButtonDown(b, DefIndex);
        }

        public bool ButtonUp(NesButton b)
        {
            return ButtonUp(b, DefIndex);
        }

        public bool ButtonLongPress(NesButton b)
        {
            return ButtonLongPress(b, DefIndex);
        }

        public bool ButtonPress(NesButton b)
        {
            return ButtonPress(b, DefIndex);
        }
    }
}
