/*
 * Moves a target RectTransform by the cursor's movement while this object is dragged, and moves
 * itself to a preset local position when the VR runtime setting changes.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using System.ComponentModel;
using DalvaRen.Utils;

namespace DalvaRen.UI {
public class VRDraggableHandle : MonoBehaviour, IDragHandler {
  private RectTransform drag;
  private Canvas canvas;

  void Start() {
    // The canvas is taken only from the direct parent; without one, OnDrag throws.
    canvas = transform.parent.GetComponent<Canvas>();

    SettingManager.Ins.PropertyChanged += OnSettingChanged;
  }

  void OnDestroy() {
    SettingManager.Ins.PropertyChanged -= OnSettingChanged;
  }


  private void OnSettingChanged(object sender, System.ComponentModel.PropertyChangedEventArgs args){
    if (args.PropertyName == "VrRuntimeId"){
        Misc.RunInMainThread(()=>{
          // With a flat screen the handle goes to the origin; with VR it goes to (35, 235, 0).
          if (SettingManager.Ins.VrRuntime == (int)VRRuntime.None){
            transform.localPosition = Vector3.zero;
          }else{
            transform.localPosition = new Vector3(35, 235, 0);
          }
        });
    }
  }
  
  public void Drag(RectTransform newDrag) {
    drag = newDrag;
  }

  /// <summary>
  /// Converts the current and previous cursor positions into the target's local space and adds
  /// their difference to its position, keeping z. A new position of (10,4) and an old one of (7,4)
  /// move the target 3 units right.
  /// </summary>
  public virtual void OnDrag(PointerEventData eventData) {
    if (canvas == null) {
      throw new MissingComponentException(gameObject.name + " not in Canvas hierarchy.");
    }

    Vector2 newPosition, oldPosition;

      RectTransformUtility.ScreenPointToLocalPointInRectangle(drag,
          CursorManager.Ins.pos, eventData.pressEventCamera, out newPosition);
      RectTransformUtility.ScreenPointToLocalPointInRectangle(drag,
          CursorManager.Ins.oldPos, eventData.pressEventCamera, out oldPosition);

    Vector3 newLocalPosition = new Vector3(
      drag.localPosition.x + (newPosition.x - oldPosition.x),
      drag.localPosition.y + (newPosition.y - oldPosition.y),
      drag.localPosition.z
    );

    drag.localPosition = newLocalPosition;
  }
}
}
