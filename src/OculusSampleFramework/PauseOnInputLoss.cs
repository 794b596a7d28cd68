using UnityEngine;

namespace OculusSampleFramework{
    /// <summary>
    /// Pauses the game when input focus is lost and resumes the game on input focus gain.
    /// </summary>
    public class PauseOnInputLoss : MonoBehaviour{
        private void Start(){
            OVRManager.InputFocusAcquired+=OnInputFocusAcquired;
            OVRManager.InputFocusLost+=OnInputFocusLost;
        }

        private void OnDestroy(){
            OVRManager.InputFocusAcquired-=OnInputFocusAcquired;
            OVRManager.InputFocusLost-=OnInputFocusLost;
        }

        private void OnInputFocusLost(){
            // Scaled time stops, but Update still runs with deltaTime 0.
            UnityEngine.Time.timeScale=0.0f;
        }

        private void OnInputFocusAcquired(){
            // Resets to 1, not to any earlier custom scale.
            UnityEngine.Time.timeScale=1.0f;
        }
    }
}
