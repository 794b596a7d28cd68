// Stand-in for UIWidgets' Dialog, DialogButton, DialogActions and ModalHelper: a shown dialog keeps its title and
// message, has one Button child per action (named by its label; a click runs the action and hides the dialog
// when it returns true) and an optional modal backdrop.
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace UIWidgets
{
    public class DialogButton
    {
        public DialogButton(string label, Func<bool> action)
        {
            Label = label;
            Action = action;
        }
        public string Label { get; set; }
        public Func<bool> Action { get; set; }
    }

    /// <summary>Buttons of a dialog in order; collection initializer form { { "Label", action } }.</summary>
    public class DialogActions : List<DialogButton>
    {
        public void Add(string label, Func<bool> action) { Add(new DialogButton(label, action)); }
    }

    public class Dialog : MonoBehaviour
    {
        public Text TitleText;
        public Text ContentText;
        public Image Icon;
        public Transform ButtonsContainer;
        protected bool IsTemplate { get; set; } = true;
        protected int? ModalKey { get; set; }
        public string Title { get; private set; }
        public string Message { get; private set; }
        private readonly List<Button> buttons = new List<Button>();
        private Action onCloseAction;

        public static bool Close() { return true; }

        public Dialog Clone()
        {
            var copy = Instantiate(gameObject, transform.parent).GetComponent<Dialog>();
            copy.IsTemplate = false;
            copy.gameObject.SetActive(false);
            return copy;
        }

        /// <summary>One Show for every call form of the program: positional up to modalSprite, then the colour as
        /// `color` (the backdrop colour; `backgroundColor` too), the canvas as `parentCanvas`, and the callbacks by name.</summary>
        public void Show(string title = null, string message = null, IList<DialogButton> buttons = null, string focusButton = null,
            Vector3? position = null, Sprite icon = null, bool modal = false, Sprite modalSprite = null, Color? color = null,
            Canvas parentCanvas = null, RectTransform content = null, Action onClose = null, Func<int, bool> onCancel = null,
            Action<Dialog> onShow = null, bool setActive = true, Transform closeTransform = null, Color? backgroundColor = null,
            object cref = null, Action<int> onSelectButton = null)
        {
            // In this stub, content, onCancel, closeTransform, cref and onSelectButton are
            // accepted but never used. UIWidgets' Dialog places a given content in the dialog and
            // calls onCancel when the dialog is cancelled.
            if (IsTemplate) Debug.LogWarning("Use the template clone, not the template itself: DialogTemplate.Clone().Show(...)");
            SetInfo(title, message, icon);
            var root = parentCanvas != null ? parentCanvas.transform : Utilities.FindTopmostCanvas(transform);
            if (root != null) transform.SetParent(root, false);
            ModalKey = modal ? ModalHelper.Open(this, modalSprite, color ?? backgroundColor) : null;
            transform.SetAsLastSibling();
            transform.localPosition = position ?? Vector3.zero;
            onCloseAction = onClose;
            if (setActive) gameObject.SetActive(true);
            CreateButtons(buttons, focusButton);
            onShow?.Invoke(this);
        }

        public virtual void SetInfo(string title = null, string message = null, Sprite icon = null)
        {
            Title = title;
            Message = message;
            if (TitleText != null && title != null) TitleText.text = title;
            if (ContentText != null && message != null) ContentText.text = message;
            if (Icon != null) Icon.sprite = icon;
        }

        public virtual void CreateButtons(IList<DialogButton> buttons, string focusButton)
        {
            foreach (var b in this.buttons) Destroy(b.gameObject);
            this.buttons.Clear();
            if (buttons == null) return;
            foreach (var db in buttons)
            {
                var go = new GameObject(db.Label, typeof(RectTransform));
                go.transform.SetParent(ButtonsContainer != null ? ButtonsContainer : transform, false);
                var button = go.AddComponent<Button>();
                var action = db.Action;
                button.onClick.AddListener(() =>
                {
                    if (action == null || action()) Hide();
                });
                this.buttons.Add(button);
                if (db.Label == focusButton && EventSystem.current != null) EventSystem.current.SetSelectedGameObject(go);
            }
        }

        public virtual void Hide()
        {
            if (ModalKey.HasValue) ModalHelper.Close(ModalKey.Value);
            ModalKey = null;
            gameObject.SetActive(false);
            var close = onCloseAction;
            onCloseAction = null;
            close?.Invoke();
        }
    }

    public class DialogCustom<T> : Dialog where T : Dialog
    {
    }

    /// <summary>The modal backdrop: a full-size Image under the topmost canvas of its owner.</summary>
    public class ModalHelper : MonoBehaviour
    {
        private static readonly Dictionary<int, ModalHelper> used = new Dictionary<int, ModalHelper>();
        private static int next;

        public static int? Open(Component owner, Sprite sprite = null, Color? color = null)
        {
            var parent = Utilities.FindTopmostCanvas(owner.transform) ?? owner.transform.parent;
            var go = new GameObject("ModalHelper", typeof(RectTransform));
            go.transform.SetParent(parent, false);
            var image = go.AddComponent<Image>();
            image.sprite = sprite;
            image.color = color ?? new Color(0, 0, 0, 0.8f);
            go.transform.SetSiblingIndex(owner.transform.GetSiblingIndex());
            var key = ++next;
            used[key] = go.AddComponent<ModalHelper>();
            return key;
        }

        public static ModalHelper GetInstance(int key) { return used[key]; }

        public static void Close(int key)
        {
            if (used.TryGetValue(key, out var m))
            {
                used.Remove(key);
                if (m != null) Destroy(m.gameObject);
            }
        }
    }
}
