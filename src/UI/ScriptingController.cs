/*
 * Script editor and console panel. The list shows ScriptManager's scripts. Selecting one fills the
 * name, tag, code and flag fields, and New, Adjust and Delete act on those fields and then reload.
 * Console lines run through Script.DoString and go into a history that the arrow keys browse.
 * Script's static output, input, error and clear events update the view through
 * Misc.RunInMainThread, and engine start and load events reload the whole panel.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using TMPro;
using UIWidgets;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    public class ScriptingController : MonoBehaviour
    {
        /// <summary>
        /// Picks the rich-text color OnNewMsg wraps around each message.
        /// </summary>
        private enum MsgType
        {
            ERROR,
            INPUT,
            OUTPUT
        }

        public ListView scriptList;
        public InputField sName;
        public InputField tags;
        public InputField code;
        public Toggle enable;
        public Toggle error;
        public Script script;
        public Button newButton;
        public Button adjustButton;
        public Button deleteButton;

        [SerializeField] TMP_InputField input;
        [SerializeField] TMP_InputField view;

        /// <summary>
        /// Submitted commands, oldest first, with no duplicates.
        /// </summary>
        private List<string> inputHistory = new List<string>();
        /// <summary>
        /// Set to -1 after each submission, so the next arrow press starts from one end of the
        /// history.
        /// </summary>
        private int inputIndex;

        private void Awake()
        {
            // Each console event is sent to OnNewMsg with its message type.
            Script.onNewOutput += text => OnNewMsg(MsgType.OUTPUT, text);
            Script.onNewInput += text => OnNewMsg(MsgType.INPUT, text);
            Script.onNewError += text => OnNewMsg(MsgType.ERROR, text);
            Script.onClear += OnClear;
            input.onSubmit.AddListener(OnSubmit);
            StartCoroutine(ScrollToEnd());
        }

        private void OnGameStart()
        {
            // The reload is posted through Misc.RunInMainThread before it touches any widget.
            Misc.RunInMainThread(() =>
            {
                Reload();
            });
        }

        private void OnEnable()
        {
            Engine.Ins.onStart += OnGameStart;
            Engine.Ins.onLoad += OnGameStart;
            newButton.onClick.AddListener(New);
            adjustButton.onClick.AddListener(Adjust);
            deleteButton.onClick.AddListener(Delete);
            // Drops a remembered script that ScriptManager no longer returns under its name, so
            // the form does not edit an object that is no longer registered.
            if (script != null && ScriptManager.Ins.GetScript(script.name) != script)
            {
                script = null;
            }
            Reload();
        }

        private void OnDisable()
        {
            newButton.onClick.RemoveListener(New);
            adjustButton.onClick.RemoveListener(Adjust);
            deleteButton.onClick.RemoveListener(Delete);
            Engine.Ins.onStart -= OnGameStart;
            Engine.Ins.onLoad -= OnGameStart;
        }

        private void ReloadList()
        {
            // Rebuilds the list in ScriptManager's order, then selects the current script again by
            // its name.
            scriptList.Clear();
            for (int i = 0; i < ScriptManager.Ins.Count; i++)
            {
                scriptList.Add(ScriptManager.Ins.GetScript(i).name);
            }
            if (script != null)
            {
                scriptList.Select(scriptList.FindIndex(script.name));
            }
        }

        private void ReloadScript()
        {
            if (script != null)
            {
                sName.text = script.name;
                tags.text = script.TagStr;
                code.text = script.Source;
                enable.isOn = script.enable;
                error.isOn = script.error;
            }
            else
            {
                sName.text = string.Empty;
                tags.text = string.Empty;
                code.text = string.Empty;
                // Form defaults with no script selected: enabled on and error off.
                enable.isOn = true;
                error.isOn = false;
            }
        }

        private void Reload()
        {
            ReloadList();
            ReloadScript();
        }

        public void OnSelectScript(int index, string name)
        {
            script = ScriptManager.Ins.GetScript(name);
            ReloadScript();
        }

        public void Adjust()
        {
            if (script != null)
            {
                script.enable = enable.isOn;
                script.TagStr = tags.text;
                script.Name = sName.text;
                script.Source = code.text;
                // The reload runs after the writes, so a changed name appears in the list.
                Reload();
            }
        }

        public void Delete()
        {
            if (script != null)
            {
                script.Delete();
                // Clearing the reference makes Reload show the empty defaults.
                script = null;
                Reload();
            }
        }

        public void New()
        {
            // Creates the script from the form fields and runs its start step at once, after the
            // reload has selected it.
            script = ScriptManager.Ins.CreateNewScript(sName.text, code.text, tags.text, enable.isOn);
            Reload();
            script.RunStart();
        }

        private void Update()
        {
            // Adjust and New need all three fields non-empty. New is also hidden while a script
            // with the typed name exists, so this panel cannot create two scripts with one name.
            bool valid = !sName.text.Equals(string.Empty) && !tags.text.Equals(string.Empty) && !code.text.Equals(string.Empty);
            deleteButton.gameObject.SetActive(script != null);
            adjustButton.gameObject.SetActive(script != null && valid);
            newButton.gameObject.SetActive((ScriptManager.Ins.GetScript(sName.text) == null) && valid);

            if (input.isFocused && inputHistory.Count > 0)
            {
                if (Input.GetKeyDown(KeyCode.UpArrow) && !string.Empty.Equals(inputHistory))
                {
                    if (inputIndex == -1)
                    {
                        inputIndex = inputHistory.Count - 1;
                    }
                    else
                    {
                        // Up moves to older entries and wraps. With 3 entries, index 0 goes to
                        // (0+3-1)%3 = 2. From -1 it jumps to the newest entry.
                        inputIndex = (inputIndex + inputHistory.Count - 1) % inputHistory.Count;
                    }
                    input.text = inputHistory[inputIndex];
                    // Puts the caret after the recalled text.
                    input.caretPosition = input.text.Length;
                }
                else if (Input.GetKeyDown(KeyCode.DownArrow) && !string.Empty.Equals(inputHistory))
                {
                    if (inputIndex == -1)
                    {
                        inputIndex = 0;
                    }
                    else
                    {
                        // Down moves to newer entries and wraps from the last entry to 0. From -1
                        // it starts at the oldest entry.
                        inputIndex = (inputIndex + inputHistory.Count + 1) % inputHistory.Count;
                    }
                    input.text = inputHistory[inputIndex];
                    input.caretPosition = input.text.Length;
                }
            }
        }

        private void OnSubmit(string text)
        {
            if (!text.Equals(string.Empty))
            {
                string newInput = text.Trim();
                input.text = string.Empty;
                // Gives focus back to the field so the user can keep typing.
                input.ActivateInputField();
                Script.DoString(newInput);
                // Removing earlier copies moves a repeated command to the newest position instead
                // of storing it twice.
                inputHistory.RemoveAll(x => newInput.Equals(x));
                inputHistory.Add(newInput);
                inputIndex = -1;
            }
        }

        private void OnClear()
        {
            Misc.RunInMainThread(() =>
            {
                view.text = string.Empty;
            });
        }

        private void OnNewMsg(MsgType type, string text)
        {
            Misc.RunInMainThread(() =>
            {
                switch (type)
                {
                    case MsgType.ERROR:
                        // Only the opening tags are added here. The text and the closing tags
                        // follow after the switch.
                        view.text += "<b><color=red>";
                        break;
                    case MsgType.INPUT:
                        view.text += "<b><color=black>";
                        break;
                    case MsgType.OUTPUT:
                        view.text += "<b><color=blue>";
                        break;
                }
                view.text += text + "</color></b>\r\n";
                // A coroutine can only be started while the component is active and enabled.
                // Otherwise the scrollbar is set directly.
                if (isActiveAndEnabled)
                {
                    StartCoroutine(ScrollToEnd());
                }
                else
                {
                    view.verticalScrollbar.value = 1;
                }
            });
        }

        IEnumerator ScrollToEnd()
        {
            // The final value of 1 is set one frame later, after the text has grown.
            view.verticalScrollbar.value = 0.99f;
            yield return null;
            view.verticalScrollbar.value = 1;
        }
    }
}
