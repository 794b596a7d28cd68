// Stand-in for UIWidgets' ObservableList<T> and the small helpers (Utilities, extension methods, ResizeListener,
// Progressbar, Switch, ColorPicker, ScrollRectPaginator, Tabs): they keep their state and raise their events.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UIWidgets
{
    public delegate void OnChange();

    /// <summary>A list that raises OnChange after each change (once per BeginUpdate/EndUpdate batch), kept sorted by Comparison when set.</summary>
    public class ObservableList<T> : IList<T>
    {
        private readonly List<T> items = new List<T>();
        private int updates;
        private bool changed;
        private Comparison<T> comparison;
        public event OnChange OnChange;

        public ObservableList() { }
        public ObservableList(IEnumerable<T> collection) { items.AddRange(collection); }

        public Comparison<T> Comparison { get { return comparison; } set { comparison = value; Changed(); } }

        public void BeginUpdate() { updates++; }

        public void EndUpdate()
        {
            if (updates > 0) updates--;
            if (updates == 0 && changed) Changed();
        }

        public void CollectionItemChanged() { Changed(); }

        private void Changed()
        {
            if (updates > 0)
            {
                changed = true;
                return;
            }
            changed = false;
            if (comparison != null) items.Sort(comparison);
            OnChange?.Invoke();
        }

        public T this[int index] { get { return items[index]; } set { items[index] = value; Changed(); } }
        public int Count { get { return items.Count; } }
        public bool IsReadOnly { get { return false; } }
        public void Add(T item) { items.Add(item); Changed(); }
        public void AddRange(IEnumerable<T> collection) { items.AddRange(collection); Changed(); }
        public void Clear() { items.Clear(); Changed(); }
        public bool Contains(T item) { return items.Contains(item); }
        public void CopyTo(T[] array, int arrayIndex) { items.CopyTo(array, arrayIndex); }
        public int IndexOf(T item) { return items.IndexOf(item); }
        public void Insert(int index, T item) { items.Insert(index, item); Changed(); }
        public bool Remove(T item)
        {
            var r = items.Remove(item);
            if (r) Changed();
            return r;
        }
        public void RemoveAt(int index) { items.RemoveAt(index); Changed(); }
        public IEnumerator<T> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public static class Utilities
    {
        /// <summary>The transform of the outermost Canvas above current, or null.</summary>
        public static Transform FindTopmostCanvas(Transform current)
        {
            Transform found = null;
            for (var t = current; t != null; t = t.parent)
            {
                if (t.GetComponent<Canvas>() != null) found = t;
            }
            return found;
        }
    }

    public static class Extensions
    {
        public static void ForEach<T>(this T[] source, Action<T> action)
        {
            foreach (var x in source) action(x);
        }

        public static T GetOrAddComponent<T>(this Component obj) where T : Component
        {
            var c = obj.GetComponent<T>();
            return c != null ? c : obj.gameObject.AddComponent<T>();
        }
    }

    /// <summary>
    /// OnResize is never invoked in this stub, whereas UIWidgets' ResizeListener raises it when its
    /// object's RectTransform changes size.
    /// </summary>
    public class ResizeListener : MonoBehaviour
    {
        public UnityEvent OnResize = new UnityEvent();
    }

    /// <summary>
    /// Only the clamped Value is kept in this stub and nothing is drawn, whereas UIWidgets'
    /// Progressbar shows the value on screen.
    /// </summary>
    public class Progressbar : MonoBehaviour
    {
        public int Max = 100;
        private int value;
        public int Value { get { return value; } set { this.value = Mathf.Clamp(value, 0, Max); } }
    }

    public class SwitchEvent : UnityEvent<bool> { }

    public class Switch : MonoBehaviour
    {
        public SwitchEvent OnValueChanged = new SwitchEvent();
        private bool isOn;
        public bool IsOn
        {
            get { return isOn; }
            set
            {
                if (isOn == value) return;
                isOn = value;
                OnValueChanged?.Invoke(value);
            }
        }
    }

    public class ColorPickerChangeEvent : UnityEvent<Color32> { }

    /// <summary>Its input is the library picker's hex block: a text field named "hex" whose end of edit takes RRGGBB or
    /// RRGGBBAA (a leading # is allowed) as the colour; other text is ignored.</summary>
    public class ColorPicker : MonoBehaviour
    {
        public ColorPickerChangeEvent OnChange = new ColorPickerChangeEvent();
        private Color32 color = new Color32(255, 255, 255, 255);
        private InputField hex;
        public Color32 Color32
        {
            get { return color; }
            set
            {
                color = value;
                if (hex != null) hex.SetTextWithoutNotify(ToHex(color));
                OnChange.Invoke(color);
            }
        }
        public Color Color { get { return color; } set { Color32 = value; } }

        private void Awake()
        {
            var go = new GameObject("hex", typeof(RectTransform));
            go.transform.SetParent(transform, false);
            hex = go.AddComponent<InputField>();
            hex.SetTextWithoutNotify(ToHex(color));
            hex.onEndEdit.AddListener(text =>
            {
                text = text.TrimStart('#');
                if ((text.Length == 6 || text.Length == 8) && uint.TryParse(text, System.Globalization.NumberStyles.HexNumber, null, out var v))
                {
                    if (text.Length == 6) v = v << 8 | 0xFF;
                    Color32 = new Color32((byte)(v >> 24), (byte)(v >> 16), (byte)(v >> 8), (byte)v);
                }
            });
        }

        private static string ToHex(Color32 c) => string.Format("{0:X2}{1:X2}{2:X2}{3:X2}", c.r, c.g, c.b, c.a);
    }

    public enum PaginatorDirection { Auto, Horizontal, Vertical }

    public class ScrollRectPageSelect : UnityEvent<int> { }

    /// <summary>Pages of a ScrollRect: CurrentPage is kept in [0, Pages) and moves the ScrollRect's normalized position.</summary>
    public class ScrollRectPaginator : MonoBehaviour
    {
        public ScrollRect ScrollRect;
        public PaginatorDirection Direction = PaginatorDirection.Horizontal;
        public ScrollRectPageSelect OnPageSelect = new ScrollRectPageSelect();
        public int Pages { get; set; } = 1;
        private int currentPage;
        public int CurrentPage
        {
            get { return currentPage; }
            set
            {
                var page = Mathf.Clamp(value, 0, Mathf.Max(Pages - 1, 0));
                if (page == currentPage) return;
                currentPage = page;
                var sr = ScrollRect != null ? ScrollRect : GetComponent<ScrollRect>();
                if (sr != null && Pages > 1)
                {
                    float pos = page / (float)(Pages - 1);
                    if (Direction == PaginatorDirection.Vertical) sr.verticalNormalizedPosition = 1f - pos; else sr.horizontalNormalizedPosition = pos;
                }
                OnPageSelect.Invoke(page);
            }
        }
    }

    [Serializable]
    public class Tab
    {
        public string Name;
        public GameObject TabObject;
    }

    public class TabSelectEvent : UnityEvent<int> { }

    /// <summary>Shows the selected tab's object and hides the others (the first tab once it starts); a Button named
    /// "Tab NAME" per tab selects it.</summary>
    public class Tabs : MonoBehaviour
    {
        public Tab[] TabObjects = new Tab[0];
        public TabSelectEvent OnTabSelect = new TabSelectEvent();
        public Tab SelectedTab { get; private set; }
        private bool inited;

        private void Init()
        {
            if (inited) return;
            inited = true;
            foreach (var tab in TabObjects)
            {
                var go = new GameObject("Tab " + tab.Name, typeof(RectTransform));
                go.transform.SetParent(transform, false);
                var name = tab.Name;
                go.AddComponent<Button>().onClick.AddListener(() => SelectTab(name));
            }
        }

        /// <summary>Shows the first tab, unless a tab was selected before.</summary>
        protected virtual void Start()
        {
            if (inited) return;
            Init();
            if (TabObjects.Length > 0) SelectTab(TabObjects[0].Name);
        }

        /// <summary>Every tab object is deactivated first, then the chosen one activated, so selecting the tab shown
        /// enables it again.</summary>
        public void SelectTab(string tabName)
        {
            Init();
            int index = Array.FindIndex(TabObjects, t => t.Name == tabName);
            if (index < 0) throw new ArgumentException("Tab with name \"" + tabName + "\" not found.");
            foreach (var tab in TabObjects)
            {
                if (tab.TabObject != null) tab.TabObject.SetActive(false);
            }
            if (TabObjects[index].TabObject != null) TabObjects[index].TabObject.SetActive(true);
            SelectedTab = TabObjects[index];
            OnTabSelect.Invoke(index);
        }
    }
}

namespace UIWidgets.Attributes
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DataBindSupportAttribute : Attribute { }
}

namespace EasyLayoutNS
{
    /// <summary>
    /// This stub only holds the margin and spacing values and positions nothing, unlike EasyLayout,
    /// which uses them to arrange the children of its object.
    /// </summary>
    public class EasyLayout : MonoBehaviour
    {
        public float MarginLeft, MarginRight, MarginTop, MarginBottom;
        public bool Symmetric = true;
        public Vector2 Margin;
        public Vector2 Spacing;
    }
}
