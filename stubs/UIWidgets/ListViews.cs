// Stand-in for UIWidgets' list views (ListViewItem, ListViewBase, ListView of strings, TileView<TComponent,TItem>):
// items are copies of DefaultItem made for DataSource (a ListView's, objects named after its strings), a click selects an
// item (single selection), events are raised.
using System;
using System.Collections.Generic;
using EasyLayoutNS;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public interface IViewData<T>
    {
        void SetData(T item);
    }

    public class ListViewItemEvent : UnityEvent<ListViewItem> { }

    public class PointerUnityEvent : UnityEvent<PointerEventData> { }

    public class ListViewItem : UIBehaviour, IPointerClickHandler, IPointerDownHandler, IPointerUpHandler, ISelectHandler, ISubmitHandler
    {
        public int Index { get; set; } = -1;
        public ListViewItemEvent onClick = new ListViewItemEvent();
        public ListViewItemEvent onSelect = new ListViewItemEvent();
        public ListViewItemEvent onSubmit = new ListViewItemEvent();
        public PointerUnityEvent onPointerDown = new PointerUnityEvent();
        public PointerUnityEvent onPointerUp = new PointerUnityEvent();
        public virtual void OnPointerClick(PointerEventData eventData) { onClick.Invoke(this); }
        public virtual void OnPointerDown(PointerEventData eventData) { onPointerDown.Invoke(eventData); }
        public virtual void OnPointerUp(PointerEventData eventData) { onPointerUp.Invoke(eventData); }
        public virtual void OnSelect(BaseEventData eventData) { onSelect.Invoke(this); }
        public virtual void OnSubmit(BaseEventData eventData) { onSubmit.Invoke(this); }
    }

    public class ListViewBaseEvent : UnityEvent<int, ListViewItem> { }

    public class ListViewBase : MonoBehaviour
    {
        public ListViewBaseEvent OnSelect = new ListViewBaseEvent();
        public ListViewBaseEvent OnDeselect = new ListViewBaseEvent();
        public UnityEvent onItemSelect = new UnityEvent();
        public Transform Container;
        public ScrollRect ScrollRect;
        public EasyLayout Layout;
        /// <summary>
        /// These colours are kept but never applied in this stub, whereas UIWidgets colours each
        /// item's background by whether it is selected or highlighted.
        /// </summary>
        public Color DefaultBackgroundColor = Color.white, SelectedBackgroundColor = Color.blue, HighlightedBackgroundColor = Color.white;
        public List<ListViewItem> Items { get; } = new List<ListViewItem>();
        private int selectedIndex = -1;
        public int SelectedIndex { get { return selectedIndex; } set { if (value == -1) Deselect(selectedIndex); else Select(value); } }

        public virtual void Start() { Init(); }

        protected virtual void Update() { }

        public virtual void Init() { }

        public virtual int GetItemsCount() { return Items.Count; }

        public bool IsSelected(int index) { return index != -1 && index == selectedIndex; }

        public virtual void Select(int index)
        {
            if (index < 0 || index >= GetItemsCount() || index == selectedIndex) return;
            Deselect(selectedIndex);
            selectedIndex = index;
            OnSelect.Invoke(index, index < Items.Count ? Items[index] : null);
            onItemSelect.Invoke();
        }

        public void Deselect(int index)
        {
            if (index == -1 || index != selectedIndex) return;
            selectedIndex = -1;
            OnDeselect.Invoke(index, index < Items.Count ? Items[index] : null);
        }

        public bool IsHorizontal()
        {
            return ScrollRect != null && ScrollRect.horizontal && !ScrollRect.vertical;
        }

        /// <summary>Items in one row (vertical list) or column (horizontal list), from the sizes of the container and an item.</summary>
        public virtual int GetItemsPerBlock() { return 1; }

        protected virtual void AddCallback(ListViewItem item)
        {
            item.onClick.AddListener(ItemClicked);
            item.onSubmit.AddListener(ItemClicked);
        }

        protected virtual void RemoveCallback(ListViewItem item)
        {
            item.onClick.RemoveListener(ItemClicked);
            item.onSubmit.RemoveListener(ItemClicked);
        }

        private void ItemClicked(ListViewItem item) { Select(item.Index); }
    }

    /// <summary>One item per DataSource entry: an active copy of DefaultItem under Container named "NAME i", given its entry through IViewData.SetData.</summary>
    public class ListViewCustom<TComponent, TItem> : ListViewBase where TComponent : ListViewItem
    {
        public TComponent DefaultItem;
        private ObservableList<TItem> dataSource;
        private bool inited;

        public ObservableList<TItem> DataSource
        {
            get
            {
                if (dataSource == null) DataSource = new ObservableList<TItem>();
                return dataSource;
            }
            set
            {
                if (dataSource != null) dataSource.OnChange -= UpdateView;
                dataSource = value;
                dataSource.OnChange += UpdateView;
                if (inited) UpdateView();
            }
        }

        public TItem SelectedItem { get { return SelectedIndex == -1 ? default(TItem) : DataSource[SelectedIndex]; } }

        public override int GetItemsCount() { return DataSource.Count; }

        public override void Init()
        {
            if (inited) return;
            inited = true;
            if (Container == null) Container = DefaultItem != null && DefaultItem.transform.parent != null ? DefaultItem.transform.parent : transform;
            if (DefaultItem != null) DefaultItem.gameObject.SetActive(false);
            UpdateView();
        }

        public override int GetItemsPerBlock()
        {
            var item = DefaultItem != null ? DefaultItem.transform as RectTransform : null;
            var box = Container as RectTransform;
            if (item == null || box == null) return 1;
            float a = IsHorizontal() ? box.rect.height : box.rect.width, b = IsHorizontal() ? item.rect.height : item.rect.width;
            return b > 0 ? Mathf.Max(1, Mathf.FloorToInt(a / b)) : 1;
        }

        protected virtual void UpdateView()
        {
            if (!inited) return;
            if (SelectedIndex >= DataSource.Count) Deselect(SelectedIndex);
            while (Items.Count > DataSource.Count)
            {
                var last = Items[Items.Count - 1];
                Items.RemoveAt(Items.Count - 1);
                RemoveCallback(last);
                Destroy(last.gameObject);
            }
            // This stub makes one component per DataSource entry, with no virtualization.
            // UIWidgets' list views create components only for the items in view and reuse them
            // while scrolling.
            while (Items.Count < DataSource.Count && DefaultItem != null)
            {
                var go = Instantiate(DefaultItem.gameObject, Container);
                go.name = DefaultItem.gameObject.name + " " + Items.Count;
                go.SetActive(true);
                var item = go.GetComponent<TComponent>();
                item.Index = Items.Count;
                Items.Add(item);
                AddCallback(item);
            }
            for (int i = 0; i < Items.Count; i++)
            {
                (Items[i] as IViewData<TItem>)?.SetData(DataSource[i]);
            }
        }
    }

    public class TileView<TComponent, TItem> : ListViewCustom<TComponent, TItem> where TComponent : ListViewItem
    {
    }

    public class ListViewStringEvent : UnityEvent<int, string> { }

    /// <summary>A list of strings, each shown by an item under Container (or the list) named after its string, which a
    /// click selects; Select raises OnSelectString with the index and the string.</summary>
    public class ListView : ListViewBase
    {
        public ListViewStringEvent OnSelectString = new ListViewStringEvent();
        private readonly List<string> strings = new List<string>();
        public List<string> DataSource { get { return strings; } }
        public override int GetItemsCount() { return strings.Count; }

        public void Clear()
        {
            Deselect(SelectedIndex);
            strings.Clear();
            foreach (var item in Items)
            {
                RemoveCallback(item);
                Destroy(item.gameObject);
            }
            Items.Clear();
        }

        public int Add(string item)
        {
            strings.Add(item);
            // Here the item is a bare object with a ListViewItem and no text, so the string is not
            // displayed, unlike UIWidgets' ListView, which shows each string in its item.
            var go = new GameObject(item, typeof(RectTransform));
            go.transform.SetParent(Container != null ? Container : transform, false);
            var view = go.AddComponent<ListViewItem>();
            view.Index = Items.Count;
            Items.Add(view);
            AddCallback(view);
            return strings.Count - 1;
        }

        public int FindIndex(string item) { return strings.IndexOf(item); }

        public override void Select(int index)
        {
            if (index < 0 || index >= strings.Count || index == SelectedIndex) return;
            base.Select(index);
            OnSelectString.Invoke(index, strings[index]);
        }
    }
}
