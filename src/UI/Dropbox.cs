using UnityEngine;
using UnityEngine.UI;
using UnityEngine.EventSystems;
using System.Collections.Generic;

namespace DalvaRen.UI {
	// Issue: Unity UI dropdown panel is on screen UI, if 3d world ui is at the same position, it can clipped by world ui
	// This issue avoid that, putting the panel on the blocker.
	// keep in mind that blocker is full screen obstacle
	public class Dropbox : Dropdown {

		static Canvas rootCanvas;

		public override void OnPointerClick(PointerEventData eventData) {
			Show();
		}

		public override void OnSubmit(BaseEventData eventData) {
			Show();
		}
		public void Show() {
			base.Show();
			UnityEngine.Transform panel = transform.Find("Dropdown List");
			// No list child: base Show opened nothing (not interactable) or the list is already open and moved.
			if (panel == null) return;
			Canvas canvas = panel.GetComponent<Canvas>();
			// Cached once for all dropdowns, on the assumption that every dropdown shares one root
			// canvas holding the blocker.
			if (rootCanvas == null) {
				rootCanvas = canvas.rootCanvas;
			}

			// Destroy the list's raycast cast and the list's canvas
			Destroy(panel.GetComponent<BaseRaycaster>()); //this clean the dropdown element raycast
			Destroy(canvas);

			// destroy blocker's raycast and blocker's canvas
			UnityEngine.Transform blocker = rootCanvas.transform.Find("Blocker");
			Destroy(blocker.GetComponent<BaseRaycaster>());
			canvas = blocker.GetComponent<Canvas>(); Destroy(canvas);
			// Reparenting with worldPositionStays true keeps the list where it appeared on screen.
			panel.SetParent(blocker.transform.parent, true);
			// The blocker goes last, then the panel after it, so the panel draws and receives
			// clicks above the full-screen blocker.
			blocker.SetAsLastSibling();
			panel.SetAsLastSibling();
		}
	}
}
