/*
 * Shows a paged tile grid of IItem entries, four per row and three per column. Reload refills
 * OriginalItems from getData inside one update batch. A change to that list fires ReorderItems,
 * which rebuilds DataSource in display order and pads the last page with EmptyItem. A pointer-down
 * on an already selected tile, or a pointer event on a GameSlotItem, raises onOpen. The grid
 * deselects when the event system has no selected object.
 */
using DalvaRen.Utils;
using System;
using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;

namespace DalvaRen.UI
{
    public class GameTileView : TileView<GameSlotItem, IItem>
    {
        protected const int PerRow = 4;
        protected const int PerColumn = 3;
        protected const int PerPage = PerRow * PerColumn;

        [SerializeField]
        public IItem EmptyItem;

        ObservableList<IItem> originalItems;
        public ObservableList<IItem> OriginalItems
        {
            get
            {
                if (originalItems == null)
                {
                    originalItems = new ObservableList<IItem>();
                    originalItems.OnChange += ReorderItems;
                }
                return originalItems;
            }
        }

        public Comparison<IItem> SortOption { set => OriginalItems.Comparison = value; }

        public Func<IEnumerable<IItem>> getData;

        public event Action<GameSlotItem> onOpen = view => { };

        public override void Start()
        {
            base.Start();
            onItemSelect.AddListener(OnItemSelect);
        }

        protected override void AddCallback(ListViewItem item)
        {
            if (item == null) return;
            base.AddCallback(item);
            item.onPointerDown.AddListener(OnOpen);
        }

        protected override void RemoveCallback(ListViewItem item)
        {
            if (item == null) return;
            base.RemoveCallback(item);
            item.onPointerDown.RemoveListener(OnOpen);
        }

        void OnItemSelect()
        {
            if (SelectedItem is Game g && g.IsRemoveable)
                NotificationManager.Ins.Notify($"Profile Maker: {g.profile.Maker}", NotificationManager.MsgType.Normal, 2f);
        }

        public void Reload()
        {
            OriginalItems.BeginUpdate();
            OriginalItems.Clear();
            if (getData != null)
                OriginalItems.AddRange(getData());
            OriginalItems.EndUpdate();
        }

        // rearrange display order for paging display
        public void ReorderItems() // 獨立出來的好處是，需要時可手動強制觸發
        {
            var items = DataSource;
            // 做 re-arrange 動作前要先 deselect，不然會有殘影
            Deselect(SelectedIndex);
            items.BeginUpdate();
            items.Clear();

            // Rounds the count up to whole pages. With 13 items, ceil(13/12) is 2 pages, so there
            // are 24 slots, and 11 of them hold EmptyItem.
            var total = Mathf.CeilToInt(originalItems.Count / (float)PerPage) * PerPage;
            for (int i = 0; i < total; i++)
            {
                // page offset + drag 90 + segment by 3 + by column
                int reorder = (i / PerPage * PerPage) + ((i % PerColumn) * PerRow) + ((i % PerPage) / PerColumn); ;
                // Source indexes past the real count become EmptyItem placeholders, which fills
                // out the last page.
                items.Add(reorder < OriginalItems.Count ? OriginalItems[reorder] : EmptyItem);
            }
            items.EndUpdate();
        }

        public void UpdateGraphic(IItem item)
        {
            foreach (var x in Items)
            {
                var i = x as GameSlotItem;
                // Compares by reference, so each tile bound to this item is refreshed with its
                // current data.
                if (i.item == item)
                    i.SetData(item);
            }
        }

        protected override void Update()
        {
            // Keeps the grid's selection in step with the event system by clearing it once nothing
            // is selected there.
            if (EventSystem.current.currentSelectedGameObject == null && SelectedIndex != -1)
            {
                Deselect(SelectedIndex);
            }
        }

        public void OnOpen(ListViewItem item)
        {
            // Opens only when the pressed tile's index is already selected. A press on an
            // unselected tile raises nothing here.
            if (item != null && IsSelected(item.Index))
            {
                onOpen?.Invoke(item as GameSlotItem);
            }
        }

        public void OnOpen(PointerEventData data)
        {
            var view = data?.selectedObject?.GetComponent<GameSlotItem>();
            if (view != null)
                onOpen?.Invoke(view);
        }

        internal void ItemChanged()
        {
            OriginalItems.CollectionItemChanged();
        }
    }
}
