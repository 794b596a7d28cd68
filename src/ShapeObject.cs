/*
 * Holds a 3D pattern reference on a scene object so that code holding the object can reach its
 * pattern.
 */
using UnityEngine;

namespace DalvaRen
{
    public class ShapeObject : MonoBehaviour
    {
        public Engine3D.Pattern3D shape3D;
    }
}
