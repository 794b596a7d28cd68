// Stand-in for the Oculus integration (OVRInput, OVRPlugin, OVRManager): no headset, so nothing is tracked and
// the focus events never fire.
using System;
using UnityEngine;

public static class OVRInput
{
    [Flags]
    public enum Controller { None = 0, LTouch = 1, RTouch = 2, Touch = LTouch | RTouch }
}

public static class OVRPlugin
{
    /// <summary>No runtime takes the input focus away, so the application keeps it.</summary>
    public static bool hasInputFocus => true;
}

public class OVRManager : MonoBehaviour
{
    /// <summary>The scene's manager, or null when the scene has none.</summary>
    public static OVRManager instance { get; private set; }
    public static event Action InputFocusAcquired;
    public static event Action InputFocusLost;

    void Awake()
    {
        instance = this;
    }

    void OnDestroy()
    {
        if (instance == this)
            instance = null;
    }
}
