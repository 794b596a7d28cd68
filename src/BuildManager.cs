/*
 * Holds an inspector-assigned array of VR camera rig objects.
 */
using UnityEngine;

namespace DalvaRen
{
    public class BuildManager : MonoBehaviour
    {
        [SerializeField]
        GameObject[] vrCamRigs;
    }
}
