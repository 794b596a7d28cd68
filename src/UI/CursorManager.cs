/*
 * Shows a world-space cursor that follows the mouse only when a VR runtime is selected, and hides
 * it together with a trigger panel once the pointer stays still long enough while the engine runs.
 * Each frame, Update projects the mouse into the world, then compares the new and previous screen
 * positions to decide visibility. Start must run first to cache the engine and camera and
 * subscribe to settings changes.
 */
using System.ComponentModel;
using UnityEngine;

namespace DalvaRen.UI {
	public class CursorManager : MonoBehaviour {
		public static CursorManager Ins;

		public GameObject panelTrigger;
		public GameObject cursor;
		public Vector3 pos;
		public Vector3 oldPos;
		/// <summary>
		/// Frames of an unchanged position before hiding; at 60 frames per second this is two
		/// seconds.
		/// </summary>
		readonly int threshold = 120;

		Engine engine;
		int count;
		Vector3 mousePos;

		Camera mainCam;

		public Vector3 localPos {
			get { return cursor.transform.localPosition; }
		}

		void OnSettingChanged(object sender, PropertyChangedEventArgs args) {
			if (args.PropertyName == "VrRuntimeId") {
				ShowCursor(true);
			}
		}

		void OnEnable() {
			Cursor.visible = SettingManager.Ins.VrRuntime == (int)VRRuntime.None;
			cursor.SetActive(SettingManager.Ins.VrRuntime > (int)VRRuntime.None);
		}

		void OnDisable() {
			Cursor.visible = true;
			cursor.SetActive(false);
		}

		void ShowCursor(bool show) {
			// cursor can be visible only if vr is enabled
			if(SettingManager.Ins.VrRuntime == (int)VRRuntime.None) {
				cursor.SetActive(false);
				return;
			}	
			cursor.SetActive(show);
		}

		void Start() {
			Ins = this;
			engine = Emulator.Ins.engine;

			mainCam = Camera.main;
			count = 0;
			mousePos = Vector3.zero;
			SettingManager.Ins.PropertyChanged += OnSettingChanged;
		}

		void OnDestroy() {
			Cursor.visible = true;
		}

		void OnApplicationQuit() {
			Cursor.visible = true;
		}

		public void Update() {
			// Re-fetches Camera.main whenever the cached camera is null, destroyed or disabled.
			if(mainCam?.isActiveAndEnabled != true) {
				mainCam = Camera.main;
			}
			if(mainCam == null) {
				return;
			}
			UpdatePosition();
			UpdateVisibility();
		}

		void UpdatePosition() {
			if(mousePos != Input.mousePosition) {
				mousePos = Input.mousePosition;
				Vector2 screenPos;
				var t = mainCam.transform;
				var plane = new Plane(t.forward, t.position);
				// Rescales mouse pixels to eye-texture pixels: y 540 on a 1080-high screen with a
				// 1600-high eye texture gives 800.
				if(SettingManager.Ins.VrRuntime > (int)VRRuntime.None) {
					// converting screenpos to eye texture screenpos
					screenPos = mousePos / Screen.height * UnityEngine.XR.XRSettings.eyeTextureHeight;
				}
				else {
					screenPos = mousePos;
				}
				// The depth is this object's distance from the camera's view plane, so the cursor
				// sits on that plane.
				cursor.transform.position = mainCam.ScreenToWorldPoint(new Vector3(screenPos.x, screenPos.y,
					Mathf.Abs(plane.GetDistanceToPoint(transform.position))));

				oldPos = pos;
				pos = mainCam.WorldToScreenPoint(cursor.transform.position);
			}
			else {
				// With no mouse movement, oldPos equals pos, which lets UpdateVisibility start
				// counting idle frames.
				oldPos = pos;
			}
		}

		void UpdateVisibility() {
			if(!engine.IsRunning) {
				ShowCursor(true);
				panelTrigger.SetActive(true);
				count = 0;
			}
			else if(oldPos != pos) {
				count = 0;
				ShowCursor(true);
				panelTrigger.SetActive(true);
			}
			else if(cursor.activeSelf) {
				count += 1;
				// Once the cursor is hidden, activeSelf is false, so counting stops until the
				// mouse moves or the engine stops.
				if(count >= threshold) {
					ShowCursor(false);
					panelTrigger.SetActive(false);
				}
			}
		}
	}
}
