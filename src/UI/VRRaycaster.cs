/*
 * Makes every graphic raycast on this canvas use the CursorManager cursor instead of the pointer
 * position. It also provides IsOverUI, which raycasts all event-system raycasters at the cursor.
 */
using UnityEngine;
using System.Collections.Generic;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace DalvaRen.UI {
[RequireComponent(typeof(Canvas))]
public class VRRaycaster: GraphicRaycaster {
  public static VRRaycaster Ins;

  protected override void Start() {
    Ins = this;
    base.Start();
  }

  public override void Raycast(PointerEventData eventData, List<RaycastResult> resultAppendList) {
    eventData.position = CursorManager.Ins.pos;
    base.Raycast(eventData, resultAppendList);
  }

  /// <summary>
  /// IsOverUI reuses this event data and this list, and clears the list on each call so earlier
  /// hits are not counted.
  /// </summary>
  private readonly PointerEventData ped = new PointerEventData(EventSystem.current);
  private readonly List<RaycastResult> results = new List<RaycastResult>();

  public bool IsOverUI() {
    results.Clear();

    ped.position = CursorManager.Ins.pos;

    EventSystem.current.RaycastAll(ped, results);

    return results.Count > 0;
  }
}
}
