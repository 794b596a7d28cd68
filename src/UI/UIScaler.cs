using UnityEngine;

namespace DalvaRen.UI {
/// <summary>
/// Stretches the width to follow the screen's aspect ratio compared with 16:9; at 21:9 the x scale
/// becomes 1.3125 times the original.
/// </summary>
public class UIScaler : MonoBehaviour {
  private Vector3 oriScale;
  private float oriRatio = (float)16 / 9;

  // Use this for initialization
  private void Start() {
    oriScale = transform.localScale;
  }

  // Update is called once per frame
  private void Update() {
    float scale = ((float)Screen.width / Screen.height) / oriRatio;
    transform.localScale = new Vector3(oriScale.x * scale, oriScale.y, oriScale.z);
  }
}
}
