/*
 * Builds one InputUI row per gamepad action and shows the current bindings for the chosen player
 * and input type, refreshing every frame. Selecting a row's input field makes Gamepads listen for
 * a new binding to that action. Deselecting the field or disabling the panel stops listening. When
 * listening ends on its own, UpdateView clears the highlighted row and moves focus to the player
 * dropdown.
 */
using InControl;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;

namespace DalvaRen.UI
{
    public class InputController : MonoBehaviour
    {
        const string pressMsg = "Press any controller button";

        public GameObject panel;
        public InputUI inputControlPrefab;
        public Text device;
        public Dropdown player;
        public Dropdown type;

        int inputIndex;
        int playerIndex;
        int typeIndex;

        /// <summary>
        /// Shown in place of bindings while no controller device is attached, with one blank per
        /// default key.
        /// </summary>
        readonly string[] emptyNames = new string[Gamepads.DefKeys.Length];

        InputUI[] inputUIs = new InputUI[Gamepads.DefKeys.Length];
        void Start()
        {
            for (int i = 0; i < emptyNames.Length; i++)
            {
                emptyNames[i] = string.Empty;
            }
            for (int i = 0; i < Gamepads.ActionNames.Length; i++)
            {
                inputUIs[i] = Instantiate(inputControlPrefab, Vector3.zero, Quaternion.identity, panel.transform);
                inputUIs[i].transform.localRotation = Quaternion.identity;
                inputUIs[i].transform.localPosition = Vector3.zero;
                inputUIs[i].name = inputUIs[i].label.text = Gamepads.ActionNames[i];

                // Select and Deselect entries are added to the field's existing EventTrigger, so
                // focus changes start and stop binding capture.
                var entry = new EventTrigger.Entry() { eventID = EventTriggerType.Select };
                entry.callback.AddListener(OnSelect);
                var eventTrigger = inputUIs[i].input.GetComponent<EventTrigger>();
                eventTrigger.triggers.Add(entry);

                entry = new EventTrigger.Entry() { eventID = EventTriggerType.Deselect };
                entry.callback.AddListener(OnDeselect);
                eventTrigger.triggers.Add(entry);
            }
        }

        void OnEnable()
        {
            // No row is being bound when the panel opens, and the indexes start from the
            // dropdowns' current values.
            inputIndex = -1;
            playerIndex = player.value;
            typeIndex = type.value;
        }

        void OnDisable()
        {
            Gamepads.Ins.StopListen();
        }

        void UpdateView()
        {
            string[] list;

            if (typeIndex == (int)Gamepads.InputType.Controller)
            {
                // With the controller type chosen and no device assigned, the view shows the
                // prompt and blank rows instead of bindings.
                if (Gamepads.Ins[playerIndex].Device == InputDevice.Null)
                {
                    device.text = pressMsg;
                    list = emptyNames;
                }
                else
                {
                    // Known devices show their name, and other devices fall back to Meta.
                    if (Gamepads.Ins[playerIndex].Device.IsKnown)
                        device.text = Gamepads.Ins[playerIndex].Device.Name;
                    else
                        device.text = Gamepads.Ins[playerIndex].Device.Meta;

                    list = Gamepads.Ins[playerIndex].GetBindingTexts((Gamepads.InputType)typeIndex);
                }
            }
            else
            {
                device.text = string.Empty;
                list = Gamepads.Ins[playerIndex].GetBindingTexts((Gamepads.InputType)typeIndex);
            }

            // If a row is still marked as being bound after Gamepads has stopped listening,
            // capture has finished. The highlight is cleared and focus leaves the field.
            if (inputIndex != -1 && !Gamepads.Ins[playerIndex].IsListeningForBinding)
            {
                inputIndex = -1;
                player.Select();
            }

            for (int i = 0; i < Gamepads.ActionNames.Length; i++)
            {
                inputUIs[i].input.text = list[i];
                if (i == inputIndex)
                    inputUIs[i].input.GetComponent<Image>().color = Color.yellow;
                else
                    inputUIs[i].input.GetComponent<Image>().color = Color.white;
            }
        }

        public void OnSelect(BaseEventData eventData)
        {
            for (int i = 0; i < inputUIs.Length; i++)
            {
                // Finds which row's field was selected by comparing game objects, then starts
                // listening for that action.
                if(inputUIs[i].input.gameObject == eventData.selectedObject)
                {
                    inputIndex = i;
                    Gamepads.Ins.Listen(playerIndex, typeIndex, inputIndex);
                    return;
                }
            }
        }
        public void OnDeselect(BaseEventData eventData)
        {
            Gamepads.Ins.StopListen();
            inputIndex = -1;
        }

        public void OnPlayerChanged(int value)
        {
            // Only stores the index, and the next Update redraws the view for the new player.
            playerIndex = value;
        }

        public void OnTypeChanged(int value)
        {
            typeIndex = value;
        }

        void Update()
        {
            UpdateView();
        }
    }
}
