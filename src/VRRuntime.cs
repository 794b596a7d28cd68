namespace DalvaRen
{
    /// <summary>
    /// Values of SettingManager.VrRuntime, in the order of CameraControl's platforms and camRigs.
    /// </summary>
    public enum VRRuntime
    {
        None,
        OpenVR,
        Oculus
    }
}
