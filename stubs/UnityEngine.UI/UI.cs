// Stand-in for Unity's uGUI (UnityEngine.UI): controls keep their state and raise their UnityEvents as uGUI does
// (setting a value raises onValueChanged, SetValueWithoutNotify does not); pointer and submit events reach them
// through the EventSystem stand-in. Nothing is drawn or laid out.
using System;
using System.Collections.Generic;
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public struct ColorBlock
    {
        public Color normalColor { get; set; }
        public Color highlightedColor { get; set; }
        public Color pressedColor { get; set; }
        public Color selectedColor { get; set; }
        public Color disabledColor { get; set; }
        public float colorMultiplier { get; set; }
        public float fadeDuration { get; set; }
        public static ColorBlock defaultColorBlock
        {
            get { return new ColorBlock { normalColor = Color.white, highlightedColor = Color.white, pressedColor = Color.white, selectedColor = Color.white, disabledColor = Color.white, colorMultiplier = 1f, fadeDuration = 0.1f }; }
        }
    }

    public class VertexHelper
    {
        public int currentVertCount { get; private set; }
        public void Clear() { currentVertCount = 0; }
    }

    public class Graphic : UIBehaviour
    {
        public virtual Color color { get; set; } = Color.white;
        public bool raycastTarget { get; set; } = true;
        public virtual Material material { get; set; }
        public RectTransform rectTransform { get { return transform as RectTransform; } }
        public Canvas canvas { get { return GetComponentInParent<Canvas>(); } }
        public virtual void SetAllDirty() { SetVerticesDirty(); SetMaterialDirty(); }
        public virtual void SetMaterialDirty() { }
        /// <summary>
        /// Rebuilds the mesh at once, and SetMaterialDirty and CrossFadeColor do nothing; Unity
        /// defers rebuilds to the canvas update and CrossFadeColor tweens the renderer color.
        /// </summary>
        public virtual void SetVerticesDirty() { OnPopulateMesh(new VertexHelper()); }
        protected virtual void OnPopulateMesh(VertexHelper vh) { vh.Clear(); }
        public virtual void CrossFadeColor(Color targetColor, float duration, bool ignoreTimeScale, bool useAlpha) { }
    }

    public class MaskableGraphic : Graphic { }

    public class Text : MaskableGraphic
    {
        public virtual string text { get; set; } = "";
        public int fontSize { get; set; } = 14;
        public bool supportRichText { get; set; } = true;
    }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }
        public Sprite sprite { get; set; }
        /// <summary>
        /// Aliases sprite here, so setting overrideSprite replaces sprite; in Unity it is a
        /// separate sprite shown instead of sprite while it is not null.
        /// </summary>
        public Sprite overrideSprite { get { return sprite; } set { sprite = value; } }
        public Type type { get; set; }
        public bool preserveAspect { get; set; }
        public float fillAmount { get; set; } = 1f;
    }

    public class RawImage : MaskableGraphic
    {
        public Texture texture { get; set; }
        public Rect uvRect { get; set; } = new Rect(0, 0, 1, 1);
    }

    public class Selectable : UIBehaviour, IPointerDownHandler, IPointerUpHandler, IPointerEnterHandler, IPointerExitHandler, ISelectHandler, IDeselectHandler
    {
        private bool m_Interactable = true;
        /// <summary>
        /// A plain flag here; Unity's setter also updates the visual state and drops the selection
        /// when it turns false, and its IsInteractable also checks parent CanvasGroups.
        /// </summary>
        public bool interactable { get { return m_Interactable; } set { m_Interactable = value; } }
        public ColorBlock colors { get; set; } = ColorBlock.defaultColorBlock;
        public Graphic targetGraphic { get; set; }
        public Image image { get { return targetGraphic as Image ?? GetComponent<Image>(); } set { targetGraphic = value; } }
        public virtual bool IsInteractable() { return m_Interactable; }
        public virtual void Select()
        {
            if (EventSystem.current == null || EventSystem.current.alreadySelecting) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
        }
        public virtual void OnPointerDown(PointerEventData eventData)
        {
            // Any button selects here; Unity selects only on a left press and not when the
            // navigation mode is None.
            if (IsInteractable() && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(gameObject, eventData);
        }
        public virtual void OnPointerUp(PointerEventData eventData) { }
        public virtual void OnPointerEnter(PointerEventData eventData) { }
        public virtual void OnPointerExit(PointerEventData eventData) { }
        public virtual void OnSelect(BaseEventData eventData) { }
        public virtual void OnDeselect(BaseEventData eventData) { }
    }

    public class Button : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ButtonClickedEvent : UnityEvent { }
        public ButtonClickedEvent onClick { get; set; } = new ButtonClickedEvent();
        private void Press()
        {
            if (IsActive() && IsInteractable()) onClick.Invoke();
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left) Press();
        }
        public virtual void OnSubmit(BaseEventData eventData) { Press(); }
    }

    public class Toggle : Selectable, IPointerClickHandler, ISubmitHandler
    {
        public class ToggleEvent : UnityEvent<bool> { }
        public ToggleEvent onValueChanged = new ToggleEvent();
        public Graphic graphic;
        private bool m_IsOn;
        public bool isOn { get { return m_IsOn; } set { Set(value, true); } }
        public void SetIsOnWithoutNotify(bool value) { Set(value, false); }
        private void Set(bool value, bool send)
        {
            if (m_IsOn == value) return;
            m_IsOn = value;
            if (send) onValueChanged?.Invoke(value);
        }
        public virtual void OnPointerClick(PointerEventData eventData)
        {
            if (eventData.button == PointerEventData.InputButton.Left && IsActive() && IsInteractable()) isOn = !isOn;
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            if (IsActive() && IsInteractable()) isOn = !isOn;
        }
    }

    /// <summary>
    /// No pointer handling: a click selects the slider but leaves its value, unlike Unity's, which
    /// sets the value from the pointer position on press and drag.
    /// </summary>
    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float> { }
        public SliderEvent onValueChanged = new SliderEvent();
        private float m_Min, m_Max = 1f, m_Value;
        public bool wholeNumbers { get; set; }
        public float minValue { get { return m_Min; } set { m_Min = value; Set(m_Value, true); } }
        public float maxValue { get { return m_Max; } set { m_Max = value; Set(m_Value, true); } }
        public float value { get { return m_Value; } set { Set(value, true); } }
        public float normalizedValue
        {
            get { return Mathf.Approximately(m_Min, m_Max) ? 0 : Mathf.InverseLerp(m_Min, m_Max, m_Value); }
            set { this.value = Mathf.Lerp(m_Min, m_Max, value); }
        }
        public void SetValueWithoutNotify(float input) { Set(input, false); }
        /// <summary>While the slider is selected (a click selects it), each press of Left/Right moves it by a tenth of
        /// its range (by 1 with wholeNumbers), as Unity's keyboard navigation does.</summary>
        private void Update()
        {
            if (EventSystem.current == null || EventSystem.current.currentSelectedGameObject != gameObject || !IsInteractable()) return;
            var step = wholeNumbers ? 1f : (m_Max - m_Min) * 0.1f;
            if (Input.GetKeyDown(KeyCode.RightArrow)) value += step;
            else if (Input.GetKeyDown(KeyCode.LeftArrow)) value -= step;
        }
        private void Set(float input, bool send)
        {
            var v = Mathf.Clamp(input, Mathf.Min(m_Min, m_Max), Mathf.Max(m_Min, m_Max));
            if (wholeNumbers) v = Mathf.Round(v);
            if (m_Value == v) return;
            m_Value = v;
            if (send) onValueChanged?.Invoke(v);
        }
    }

    public class Scrollbar : Selectable
    {
        public enum Direction { LeftToRight, RightToLeft, BottomToTop, TopToBottom }
        public class ScrollEvent : UnityEvent<float> { }
        public ScrollEvent onValueChanged = new ScrollEvent();
        public Direction direction { get; set; }
        public float size { get; set; } = 0.2f;
        /// <summary>
        /// Stored but ignored: value is not snapped to steps as in Unity.
        /// </summary>
        public int numberOfSteps { get; set; }
        private float m_Value;
        public float value
        {
            get { return m_Value; }
            set
            {
                var v = Mathf.Clamp01(value);
                if (m_Value == v) return;
                m_Value = v;
                onValueChanged?.Invoke(v);
            }
        }
    }

    public class ScrollRect : UIBehaviour, IScrollHandler, IDragHandler
    {
        public class ScrollRectEvent : UnityEvent<Vector2> { }
        public ScrollRectEvent onValueChanged = new ScrollRectEvent();
        public RectTransform content;
        public RectTransform viewport;
        public bool horizontal = true, vertical = true;
        public float scrollSensitivity = 1f;
        public Scrollbar horizontalScrollbar, verticalScrollbar;
        private Vector2 m_Normalized;
        /// <summary>
        /// Raises onValueChanged on every set, even with no change, and moves no content; Unity
        /// positions the content and raises the event when the position changes.
        /// </summary>
        public Vector2 normalizedPosition { get { return m_Normalized; } set { m_Normalized = value; onValueChanged?.Invoke(value); } }
        public float horizontalNormalizedPosition { get { return m_Normalized.x; } set { normalizedPosition = new Vector2(value, m_Normalized.y); } }
        public float verticalNormalizedPosition { get { return m_Normalized.y; } set { normalizedPosition = new Vector2(m_Normalized.x, value); } }
        public virtual void OnScroll(PointerEventData data)
        {
            // Moves the normalized position by a tenth of scrollDelta times scrollSensitivity,
            // clamped to [0, 1]: a delta of (0, 1) at sensitivity 1 adds 0.1 to the vertical
            // position; Unity moves the content by the scaled delta instead.
            var d = data.scrollDelta * scrollSensitivity * 0.1f;
            normalizedPosition = new Vector2(horizontal ? Mathf.Clamp01(m_Normalized.x + d.x) : m_Normalized.x, vertical ? Mathf.Clamp01(m_Normalized.y + d.y) : m_Normalized.y);
        }
        public virtual void OnDrag(PointerEventData eventData) { }
    }

    public class InputField : Selectable, ISubmitHandler, IPointerClickHandler
    {
        public delegate char OnValidateInput(string text, int charIndex, char addedChar);
        public class SubmitEvent : UnityEvent<string> { }
        public class OnChangeEvent : UnityEvent<string> { }
        public enum ContentType { Standard, Autocorrected, IntegerNumber, DecimalNumber, Alphanumeric, Name, EmailAddress, Password, Pin, Custom }
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        public SubmitEvent onEndEdit = new SubmitEvent();
        public OnValidateInput onValidateInput;
        /// <summary>
        /// Stored but applies no character validation here, unlike Unity, where the content type
        /// sets how typed characters are checked.
        /// </summary>
        public ContentType contentType { get; set; }
        public Text textComponent;
        public int characterLimit { get; set; }
        public bool readOnly { get; set; }
        private string m_Text = "";
        private bool m_AllSelected;
        public bool isFocused { get; private set; }
        public string text { get { return m_Text; } set { SetText(value, true); } }
        public void SetTextWithoutNotify(string input) { SetText(input, false); }
        private void SetText(string value, bool send)
        {
            value = value ?? "";
            if (onValidateInput != null)
            {
                    var s = "";
                foreach (var ch in value)
                {
                    var c = onValidateInput(s, s.Length, ch);
                    if (c != 0) s += c;
                }
                value = s;
            }
            if (characterLimit > 0 && value.Length > characterLimit) value = value.Substring(0, characterLimit);
            if (m_Text == value) return;
            m_Text = value;
            if (textComponent != null) textComponent.text = value;
            if (send) onValueChanged?.Invoke(value);
        }
        public override void OnSelect(BaseEventData eventData) { ActivateInputField(); }
        /// <summary>A press in a field that has the focus already ends the selection (the caret goes to the end).</summary>
        public override void OnPointerDown(PointerEventData eventData)
        {
            bool focused = isFocused;
            base.OnPointerDown(eventData);
            if (focused) m_AllSelected = false;
        }
        public override void OnDeselect(BaseEventData eventData)
        {
            if (!isFocused) return;
            isFocused = false;
            onEndEdit?.Invoke(m_Text);
        }
        public virtual void OnSubmit(BaseEventData eventData)
        {
            // Ends the edit and raises onEndEdit even when the field is not focused; in Unity a
            // submit on an unfocused field activates it instead.
            isFocused = false;
            onEndEdit?.Invoke(m_Text);
        }
        public virtual void OnPointerClick(PointerEventData eventData) { ActivateInputField(); }
        /// <summary>While focused, the frame's typed text (the input stand-in's `type TEXT`) is added through
        /// onValidateInput; the first accepted one replaces the text while it is all selected; Return ends the edit.</summary>
        private void Update()
        {
            if (!isFocused || readOnly) return;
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
    }

    /// <summary>
    /// Keeps options and value; Show builds the "Dropdown List" child (a Canvas with a raycaster and one Toggle
    /// per option, named "Item i: text", whose click picks the option) and a "Blocker" under the root canvas,
    /// as uGUI does, so a `click` can pick an option.
    /// </summary>
    public class Dropdown : Selectable, IPointerClickHandler, ISubmitHandler, ICancelHandler
    {
        public class OptionData
        {
            public OptionData() { }
            public OptionData(string text) { this.text = text; }
            public OptionData(Sprite image) { this.image = image; }
            public OptionData(string text, Sprite image) { this.text = text; this.image = image; }
            public string text { get; set; }
            public Sprite image { get; set; }
        }
        public class DropdownEvent : UnityEvent<int> { }
        public DropdownEvent onValueChanged = new DropdownEvent();
        public Text captionText;
        private List<OptionData> m_Options = new List<OptionData>();
        public List<OptionData> options { get { return m_Options; } set { m_Options = value; RefreshShownValue(); } }
        private int m_Value;
        public int value { get { return m_Value; } set { Set(value, true); } }
        public void SetValueWithoutNotify(int input) { Set(input, false); }
        private GameObject m_Dropdown, m_Blocker;
        private void Set(int input, bool send)
        {
            var v = Mathf.Clamp(input, 0, m_Options.Count - 1);
            if (m_Options.Count == 0) v = 0;
            if (m_Value == v) return;
            m_Value = v;
            RefreshShownValue();
            if (send) onValueChanged?.Invoke(v);
        }
        public void RefreshShownValue()
        {
            if (captionText != null) captionText.text = m_Value < m_Options.Count ? m_Options[m_Value].text : "";
        }
        public void AddOptions(List<OptionData> options) { m_Options.AddRange(options); RefreshShownValue(); }
        public void AddOptions(List<string> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }
        public void AddOptions(List<Sprite> options)
        {
            foreach (var s in options) m_Options.Add(new OptionData(s));
            RefreshShownValue();
        }
        public void ClearOptions() { m_Options.Clear(); m_Value = 0; RefreshShownValue(); }
        public virtual void OnPointerClick(PointerEventData eventData) { Show(); }
        public virtual void OnSubmit(BaseEventData eventData) { Show(); }
        public virtual void OnCancel(BaseEventData eventData) { Hide(); }
        public void Show()
        {
            if (!IsActive() || !IsInteractable() || m_Dropdown != null) return;
            var root = GetComponentInParent<Canvas>();
            if (root != null) root = root.rootCanvas;
            m_Dropdown = new GameObject("Dropdown List", typeof(RectTransform));
            m_Dropdown.transform.SetParent(transform, false);
            m_Dropdown.AddComponent<Canvas>();
            m_Dropdown.AddComponent<GraphicRaycaster>();
            for (int i = 0; i < m_Options.Count; i++)
            {
                var item = new GameObject("Item " + i + ": " + m_Options[i].text, typeof(RectTransform));
                item.transform.SetParent(m_Dropdown.transform, false);
                var toggle = item.AddComponent<Toggle>();
                toggle.SetIsOnWithoutNotify(i == m_Value);
                int index = i;
                toggle.onValueChanged.AddListener(on => { value = index; Hide(); });
            }
            m_Blocker = new GameObject("Blocker", typeof(RectTransform));
            m_Blocker.transform.SetParent(root != null ? root.transform : transform, false);
            m_Blocker.AddComponent<Canvas>();
            m_Blocker.AddComponent<GraphicRaycaster>();
            m_Blocker.AddComponent<Button>().onClick.AddListener(Hide);
        }
        public void Hide()
        {
            if (m_Dropdown != null) Destroy(m_Dropdown);
            if (m_Blocker != null) Destroy(m_Blocker);
            m_Dropdown = m_Blocker = null;
            Select();
        }
    }

    public class GraphicRaycaster : BaseRaycaster
    {
        public bool ignoreReversedGraphics { get; set; } = true;
        /// <summary>Reports the pointer stand-in's UI target when it lies under this raycaster's canvas.</summary>
        public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList)
        {
            var go = EventSystem.PointerTarget();
            if (go != null && go.transform.IsChildOf(transform)) resultAppendList.Add(new RaycastResult { gameObject = go, module = this, screenPosition = eventData.position });
        }
    }

    public class CanvasScaler : UIBehaviour
    {
        public enum ScaleMode { ConstantPixelSize, ScaleWithScreenSize, ConstantPhysicalSize }
        public ScaleMode uiScaleMode { get; set; }
        public float scaleFactor { get; set; } = 1f;
        public Vector2 referenceResolution { get; set; } = new Vector2(800, 600);
    }

    public static class LayoutRebuilder
    {
        public static void ForceRebuildLayoutImmediate(RectTransform layoutRoot) { }
        public static void MarkLayoutForRebuild(RectTransform rect) { }
    }
}
