/*
 * Shows a dialog with a title, message, icon and buttons. It parents the dialog under the given
 * canvas or the topmost one, optionally opens a modal overlay, brings the dialog to the front at
 * the given position and then builds its buttons.
 */
using System;
using System.Collections.Generic;
using CurvedUI;
using UIWidgets;
using UIWidgets.Attributes;
using UnityEngine;
using UnityEngine.EventSystems;
using DalvaRen.Engine3D;
using DalvaRen.Utils;
using Tabs = UIWidgets.Tabs;
using UnityEngine.SceneManagement;

namespace DalvaRen.UI {
public class VRDialog : Dialog {
  public virtual void Show(string title = null,
      string message = null,
      IList<DialogButton> buttons = null,
      string focusButton = null,
      Vector3? position = null,
      Sprite icon = null,
      bool modal = false,
      Sprite modalSprite = null,
      Color? modalColor = null,
      Canvas canvas = null,
      RectTransform content = null,
      Action onClose = null,
      Func<int, bool> onCancel = null)
  {
      // Calling Show on the template only logs a warning; the template is still shown.
      if (IsTemplate)
      {
          Debug.LogWarning("Use the template clone, not the template itself: DialogTemplate.Clone().Show(...), not DialogTemplate.Show(...)");
      }

      // A missing position becomes the origin of the parent.
      position = position ?? new Vector3(0,0,0);

      SetInfo(title, message, icon);

      var root = canvas != null ? canvas.transform : UIWidgets.Utilities.FindTopmostCanvas(gameObject.transform);
      
      if (root != null)
      {
          transform.SetParent(root, false);
      }

      if (modal)
      {
          // When ModalHelper returns a key, the overlay gets a CurvedUIVertexEffect if it lacks
          // one.
          ModalKey = ModalHelper.Open(this, modalSprite, modalColor);
          if (ModalKey.HasValue)
          {
              ModalHelper.GetInstance(ModalKey.Value).AddComponentIfMissing<CurvedUIVertexEffect>();
          }
      }
      else
      {
          ModalKey = null;
      }

      // As the last sibling, the dialog is drawn above the other children of its parent.
      transform.SetAsLastSibling();
      transform.localPosition = position.Value;
      gameObject.SetActive(true);

      CreateButtons(buttons, focusButton);
  }
}
}
