using UnityEngine;

namespace DalvaRen {
    public class Gaze : MonoBehaviour {
        // Start is called before the first frame update
        void Start() {
            
        }

        // Update is called once per frame
        void Update() {
            
        }
    }

}
