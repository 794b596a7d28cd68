namespace DalvaRen
{
    /// <summary>
    /// Camera modes; the value indexes CameraControl's per-mode distance, rot and target.
    /// </summary>
    public enum CamMode
    {
        TPV,
        FPV
    }
}
