/*
 * Shows the mask image only while bind is masked and not selected; UI select and deselect events
 * set bind.selected.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalvaRen.UI {
public class UIMask : MonoBehaviour, ISelectHandler, IDeselectHandler {
  public Binding bind;
  public GameObject image;

  private void Update() {
    image.SetActive(bind.masked && !bind.selected);
  }

  public void OnSelect(BaseEventData eventData) {
    bind.selected = true;
  }

  public void OnDeselect(BaseEventData eventData) {
    bind.selected = false;
  }
}
}
