/*
 * Unity component tying one tile to its 3D pattern and 2D shape, plus the mesh filter and renderer
 * that Awake fetches from its object.
 */
using UnityEngine;
using DalvaRen.Engine3D;

namespace DalvaRen
{
    public class TileObject : MonoBehaviour
    {
        public Tile tile;
        public Pattern3D shape3D;
        public Shape shape2D;
        public MeshFilter meshFilter;
        public MeshRenderer meshRenderer;

        private void Awake()
        {
            meshFilter = GetComponent<MeshFilter>();
            meshRenderer = GetComponent<MeshRenderer>();
        }
    }
}
