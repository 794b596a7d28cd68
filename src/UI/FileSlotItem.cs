/*
 * Tile view slot that passes an IFileItem's data on to its FileButton.
 */
using UIWidgets;
namespace DalvaRen.UI
{
    public class FileSlotItem : ListViewItem, IViewData<IFileItem>
    {
        public FileButton fb;

        public FileItem item;

        public void SetData(IFileItem _item)
        {
            // Data that is not a FileItem casts to null, and the next line then throws.
            item = _item as FileItem;
            fb.Set(item.fb, item.text, item.path, item.dir, item.index);
        }
    }
}
