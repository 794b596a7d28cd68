/*
 * Renders one IItem as a tile in the game grid. SetData copies the item's graphic, title and slot
 * id into the UI elements, or hides them when it is given null. Each frame, Update shows the
 * delete and screenshot-import buttons only while this tile's item is the grid's selected item.
 * The button handlers cast the item to Game and pass it to VRUIController.
 */
using System;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using UIWidgets;

namespace DalvaRen.UI
{
    public class GameSlotItem : ListViewItem, IViewData<IItem>
    {
        public Text title;
        public Text slot;
        public Image graphic;
        public Image border;
        public IItem item;
        public Button delete;
        public Button importSS;
        public GameTileView gameGrid;

        string id;
        public void SetData(IItem _item)
        {
            item = _item;
            if (_item == null)
            {
                SetVisible(false);
                return;
            }
            SetVisible(true);

            id = item.Id; ;
            graphic.sprite = item.Graphic;
            graphic.type = Image.Type.Simple;
            graphic.preserveAspect = true;
            title.text = item.Title;
            // An empty title marks a blank tile and makes the graphic fully transparent, while a
            // titled item without a sprite is drawn at half alpha.
            if (title.text == string.Empty)
                graphic.color = new Color(1, 1, 1, 0);
            else if (graphic.sprite == null)
                graphic.color = new Color(1, 1, 1, 0.5f);
            else
                graphic.color = Color.white;
            if (slot != null)
                slot.text = $"Slot {id}";
        }

        void SetVisible(bool visible)
        {
            graphic.enabled = visible;
            title.enabled = visible;
            title.enabled = visible;
            border.enabled = visible;
            slot?.transform.parent.gameObject.SetActive(visible);
        }

        void Update()
        {
            // Delete appears only when the selected item is this tile's item and that item is a
            // removeable Game.
            delete?.gameObject.SetActive(gameGrid.SelectedItem == item && (item as Game)?.IsRemoveable == true);
            importSS?.gameObject.SetActive((gameGrid.SelectedItem as Game) == item && item != null);
        }

        public void ImportSS()
        {
            VRUIController.Ins.ImportSS((Game)item);
        }

        public void OnRemoveClick()
        {
            VRUIController.Ins.RemoveGame((Game)item);
        }
    }
}
