// Stand-in for TextMesh Pro's TMPro.TMP_InputField: keeps the text, validates typed characters, raises
// onValueChanged/onEndEdit/onSubmit like the original; nothing is drawn.
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace TMPro
{
    public class TMP_InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public SubmitEvent onSubmit = new SubmitEvent();
        public OnValidateInput onValidateInput;
        public Scrollbar verticalScrollbar;
        public bool isFocused { get; private set; }
        public int caretPosition { get; set; }
        private string m_Text = "";
        private bool m_AllSelected;
        /// <summary>Assigned text is taken as given (validation applies to typed characters).</summary>
        public string text
        {
            get { return m_Text; }
            set
            {
                value = value ?? "";
                if (m_Text == value) return;
                m_Text = value;
                caretPosition = Mathf.Min(caretPosition, value.Length);
                onValueChanged?.Invoke(value);
            }
        }
        public void SetTextWithoutNotify(string input) { m_Text = input ?? ""; }
        /// <summary>While focused, the frame's typed text (the input stand-in's `type TEXT`) is added through
        /// onValidateInput; the first accepted one replaces the text while it is all selected; Return submits.</summary>
        private void Update()
        {
            if (!isFocused) return;
            var s = m_Text;
            foreach (var ch in Input.inputString)
            {
                var kept = m_AllSelected ? "" : s;
                var c = onValidateInput != null ? onValidateInput(kept, kept.Length, ch) : ch;
                if (c == 0) continue;
                s = kept + c;
                m_AllSelected = false;
            }
            text = s;
            caretPosition = m_Text.Length;
            if (Input.GetKeyDown(KeyCode.Return) || Input.GetKeyDown(KeyCode.KeypadEnter)) OnSubmit(new BaseEventData(EventSystem.current));
        }
        /// <summary>Gaining the focus selects the whole text, as Unity does, so typing replaces it.</summary>
        public void ActivateInputField()
        {
            if (!isFocused) m_AllSelected = true;
            isFocused = true;
        }
        public void DeactivateInputField()
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit?.Invoke(m_Text);
        }
        public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        /// <summary>A press in a field that has the focus already ends the selection (the caret goes to the end).</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            bool focused = isFocused;
            base.OnPointerDown(eventData);
            if (focused) m_AllSelected = false;
        }
        public override void OnDeselect(BaseEventData eventData) { DeactivateInputField(); }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
        /// <summary>Enter: ends the edit, then raises onSubmit (whose listener may activate the field again).</summary>
        public virtual void OnSubmit(BaseEventData eventData)
        {
            DeactivateInputField();
            onSubmit?.Invoke(m_Text);
        }
    }
}
