/*
 * Puts a VRDraggableHandle on the handle object, or on this object when none is set, and aims it
 * at this RectTransform. Setting Handle destroys the old handle script first.
 */
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalvaRen.UI {
public class VRDraggable : MonoBehaviour {

  [SerializeField] private GameObject handle;
  private VRDraggableHandle handleScript;

  public GameObject Handle {
    get { return handle; }
    set { SetHandle(value); }
  }

  void Start () {
    SetHandle(handle != null ? handle : gameObject);
  }

  protected virtual void SetHandle(GameObject value) {
    if (handle) {
      Destroy(handleScript);
    }
    handle = value;
    handleScript = handle.AddComponent<VRDraggableHandle>();
    handleScript.Drag(gameObject.transform as RectTransform);
  }
}
}
