using UnityEngine;

namespace DalvaRen
{
    /// <summary>
    /// Pose of a hand or the head: position, euler rotation, velocity and acceleration.
    /// </summary>
    public struct XRState
    {
        public Vector3 pos;
        public Vector3 rot;
        public Vector3 vel;
        public Vector3 acc;
    }
}
