/*
 * Show stores the browser type, the extension filter and both callbacks, then calls GotoDirectory.
 * GotoDirectory refills entries, which the FileTileView reads through the getData delegate set in
 * Awake, so Awake must run before Show. The static lastDirectory is shared by every browser, and
 * each folder visited becomes the start folder of the next Show; when it is null or no longer
 * exists, Show falls back to the process's current directory. Clicks come back from the view
 * through OnSelect and OnOpen. Accept and CancelButtonClicked both hide the panel before they
 * invoke their callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;

namespace DalvaRen.UI
{
    /// <summary>
    /// Modal open/save dialog. The parent object is the dialog's panel: it is active while the
    /// browser is open. The current folder's subfolders and the files that match the filter are
    /// listed in a FileTileView, the folders above it as DirectoryButtons. Opening a folder goes
    /// into it; opening a file (or Ok) hides the browser and calls onOk with its path; Cancel hides
    /// it and calls onCancel with the current folder. Missing parts are built in Awake.
    /// </summary>
    public class FileBrowser : MonoBehaviour
    {
        public enum Type { OPEN, SAVE }

        public FileTileView fileView;
        public DirectoryButton directoryTemplate;
        public Text titleLabel;
        public InputField fileName;
        public Button okButton;
        public Button cancelButton;
        public Sprite folderIcon;
        public Sprite defaultIcon;
        public FileIcon[] fileIcons = new FileIcon[0];

        public Type type { get; private set; }
        public string CurrentDirectory { get; private set; }

        private static string lastDirectory;
        /// <summary>
        /// Lower-case extensions with a leading dot, in the form Matches compares them; the array
        /// is empty until Show, so no file matches before then.
        /// </summary>
        private string[] extensions = new string[0];
        private Action<string> onOk, onCancel;
        private readonly List<DirectoryButton> directoryButtons = new List<DirectoryButton>();
        /// <summary>
        /// Folders come first, then files, each sorted without regard to case; the last constructor
        /// argument given to each entry is its index in this list.
        /// </summary>
        private readonly List<IFileItem> entries = new List<IFileItem>();

        private void Awake()
        {
            // Builds a minimal tile template; its FileSlotItem is given the FileButton, and the
            // view uses the FileSlotItem as its DefaultItem.
            if (fileView == null)
            {
                var view = Child("Files", transform);
                var item = Child("File", view.transform);
                item.AddComponent<Image>();
                var button = item.AddComponent<FileButton>();
                button.fileIcon = Child("Icon", item.transform).AddComponent<Image>();
                button.label = Child("Label", item.transform).AddComponent<Text>();
                item.AddComponent<FileSlotItem>().fb = button;
                fileView = view.AddComponent<FileTileView>();
                fileView.DefaultItem = item.GetComponent<FileSlotItem>();
            }
            if (directoryTemplate == null)
            {
                var dir = Child("Directory", transform);
                directoryTemplate = dir.AddComponent<DirectoryButton>();
                directoryTemplate.label = dir.AddComponent<Text>();
                dir.AddComponent<Button>();
            }
            // The template stays hidden; only its clones made in UpdateDirectoryButtons are shown.
            directoryTemplate.gameObject.SetActive(false);
            if (titleLabel == null) titleLabel = Child("Title", transform).AddComponent<Text>();
            if (fileName == null) fileName = Child("FileName", transform).AddComponent<InputField>();
            if (okButton == null) okButton = Child("Ok", transform).AddComponent<Button>();
            if (cancelButton == null) cancelButton = Child("Cancel", transform).AddComponent<Button>();
            okButton.onClick.AddListener(OkButtonClicked);
            cancelButton.onClick.AddListener(CancelButtonClicked);
            // The view reads entries through this delegate, so GotoDirectory refills the same list
            // rather than replacing it.
            fileView.getData = () => entries;
            fileView.onOpen += OnOpen;
            fileView.OnSelect.AddListener((index, item) => OnSelect(index));
        }

        private static GameObject Child(string name, Transform parent)
        {
            var go = new GameObject(name, typeof(RectTransform));
            go.transform.SetParent(parent, false);
            return go;
        }

        /// <summary>
        /// Without a parent, the browser's own object acts as the panel, so Hide then deactivates
        /// the browser itself.
        /// </summary>
        private GameObject Panel => transform.parent != null ? transform.parent.gameObject : gameObject;

        public void Show(Type _type, string filter, Action<string> _onOk, Action<string> _onCancel = null, bool leftPanel = false, string title = null)
        {
            type = _type;
            // Each part is trimmed, stripped of leading dots and lower-cased, so the filter "NES|
            // .3dn" gives ".nes" and ".3dn".
            extensions = filter.Split('|').Select(e => "." + e.Trim().TrimStart('.').ToLowerInvariant()).ToArray();
            onOk = _onOk;
            onCancel = _onCancel;
            titleLabel.text = title ?? (type == Type.OPEN ? "Open" : "Save");
            fileName.text = string.Empty;
            fileName.gameObject.SetActive(type == Type.SAVE);
            // Both objects are switched on, because Hide turns off only the panel.
            gameObject.SetActive(true);
            Panel.SetActive(true);
            var dir = lastDirectory;
            GotoDirectory(dir != null && Directory.Exists(dir) ? dir : Directory.GetCurrentDirectory());
        }

        public void Hide()
        {
            Panel.SetActive(false);
        }

        public void GotoDirectory(string fullPath)
        {
            // GetFullPath turns a relative path into a full one, so the DirectoryInfo chain in
            // UpdateDirectoryButtons reaches the root; the result also becomes the start folder of
            // the next Show.
            CurrentDirectory = lastDirectory = Path.GetFullPath(fullPath);
            entries.Clear();
            foreach (var d in Directory.GetDirectories(CurrentDirectory).OrderBy(d => d, StringComparer.OrdinalIgnoreCase))
            {
                entries.Add(new FileItem(this, Path.GetFileName(d), d, true, entries.Count));
            }
            foreach (var f in Directory.GetFiles(CurrentDirectory).Where(Matches).OrderBy(f => f, StringComparer.OrdinalIgnoreCase))
            {
                entries.Add(new FileItem(this, Path.GetFileName(f), f, false, entries.Count));
            }
            fileView.Init();
            fileView.Reload();
            // Tiles are named after their entry so that a pointer can pick them by name.
            foreach (var item in fileView.Items)
            {
                item.gameObject.name = ((FileSlotItem)item).item.text;
            }
            UpdateDirectoryButtons();
        }

        private bool Matches(string file)
        {
            return extensions.Contains(Path.GetExtension(file).ToLowerInvariant());
        }

        /// <summary>
        /// One button per folder from the root down to the current one.
        /// </summary>
        private void UpdateDirectoryButtons()
        {
            foreach (var b in directoryButtons)
            {
                // Unity's Destroy takes effect at the end of the frame, but the list is cleared at
                // once, so the old buttons are never reused.
                Destroy(b.gameObject);
            }
            directoryButtons.Clear();
            var chain = new List<DirectoryInfo>();
            // Walking up from /home/a visits a, home and /; inserting each at 0 leaves the order
            // /, home, a, so the button indexes count from the root.
            for (var d = new DirectoryInfo(CurrentDirectory); d != null; d = d.Parent)
            {
                chain.Insert(0, d);
            }
            foreach (var d in chain)
            {
                // Each clone is placed under the template's parent, next to the hidden template.
                var go = Instantiate(directoryTemplate.gameObject, directoryTemplate.transform.parent);
                go.name = "Dir " + d.Name;
                go.SetActive(true);
                var button = go.GetComponent<DirectoryButton>();
                button.Set(this, d.Name, d.FullName, directoryButtons.Count);
                // The ?. lets a clone without a Button be skipped instead of throwing.
                go.GetComponent<Button>()?.onClick.AddListener(button.OnClick);
                directoryButtons.Add(button);
            }
        }

        public Sprite GetFileIcon(string fileName)
        {
            // The comparison drops the dot and ignores case, so a FileIcon extension of ".NES" or
            // "nes" matches "game.nes"; when nothing matches, defaultIcon is used.
            var ext = Path.GetExtension(fileName).TrimStart('.');
            var icon = fileIcons.FirstOrDefault(i => string.Equals(i.extension.TrimStart('.'), ext, StringComparison.OrdinalIgnoreCase));
            return icon != null ? icon.icon : defaultIcon;
        }

        private void OnSelect(int index)
        {
            var item = fileView.DataSource[index] as FileItem;
            // Only in save mode, and only for a file, does a click copy the name into the field;
            // clicking a folder leaves the typed name as it is.
            if (type == Type.SAVE && item != null && !item.dir)
            {
                fileName.text = item.text;
            }
        }

        private void OnOpen(FileSlotItem slot)
        {
            if (slot == null || slot.item == null) return;
            if (slot.item.dir)
            {
                GotoDirectory(slot.item.path);
            }
            else
            {
                Accept(slot.item.path);
            }
        }

        public void OkButtonClicked()
        {
            if (type == Type.SAVE)
            {
                // Save mode ignores the selection and joins the typed name to the current folder;
                // an empty name does nothing and keeps the dialog open.
                if (!string.IsNullOrEmpty(fileName.text))
                {
                    Accept(Path.Combine(CurrentDirectory, fileName.text));
                }
            }
            else if (fileView.SelectedIndex != -1)
            {
                // In open mode Ok behaves like opening the selected tile, so a selected folder is
                // entered rather than accepted.
                OnOpen(fileView.Items[fileView.SelectedIndex] as FileSlotItem);
            }
        }

        private void Accept(string path)
        {
            // The callback is copied first, so a callback that calls Show again reopens the
            // already hidden panel, while the original callback still runs once.
            var callback = onOk;
            Hide();
            callback?.Invoke(path);
        }

        public void CancelButtonClicked()
        {
            var callback = onCancel;
            Hide();
            // Cancel passes the folder being shown, which is also the start folder of the next
            // Show.
            callback?.Invoke(CurrentDirectory);
        }
    }
}
