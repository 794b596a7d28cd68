/*
 * Tile view of file entries that reloads its items from the getData callback and raises onOpen
 * when an entry is activated.
 */
using System;

using System.Collections.Generic;
using UIWidgets;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalvaRen.UI
{
    public class FileTileView : TileView<FileSlotItem, IFileItem>
    {
        public event Action<FileSlotItem> onOpen = delegate (FileSlotItem a)
        {
        };

        public Func<IEnumerable<IFileItem>> getData;

        protected override void AddCallback(ListViewItem item)
        {
            base.AddCallback(item);
            // A pointer-down on an item is routed to OnSubmit(ListViewItem).
            item.onPointerDown.AddListener(OnSubmit);
        }

        protected override void RemoveCallback(ListViewItem item)
        {
            base.RemoveCallback(item);
            item.onPointerDown.RemoveListener(OnSubmit);
        }

        public void Reload()
        {
            // The selection is cleared before the data is replaced; the list is then emptied and
            // refilled between BeginUpdate and EndUpdate. With no getData, it stays empty.
            Deselect(SelectedIndex);
            DataSource.BeginUpdate();
            DataSource.Clear();
            if (getData != null)
            {
                DataSource.AddRange(getData.Invoke());
            }
            DataSource.EndUpdate();
        }

        protected override void Update()
        {
            // Drops the selection once the EventSystem has no selected object.
            if (EventSystem.current.currentSelectedGameObject == null && SelectedIndex != -1)
            {
                Deselect(SelectedIndex);
            }
        }

        public void OnSubmit(ListViewItem item)
        {
            // Raises onOpen only when the pressed item is already selected.
            if (IsSelected(item.Index))
            {
                onOpen?.Invoke(item as FileSlotItem);
            }
        }

        public void OnSubmit(PointerEventData data)
        {
            // Opens whatever object the event reports as selected, with no selection check;
            // objects without a FileSlotItem are ignored.
            FileSlotItem fsi = data?.selectedObject?.GetComponent<FileSlotItem>();
            if (fsi) {
                onOpen?.Invoke(fsi);
            }
        }
    }
}
