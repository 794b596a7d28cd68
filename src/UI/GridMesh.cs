/*
 * Draws a grid over a RectTransform as one mesh with two submeshes: a background quad using a
 * white material and grid lines using a black one. DrawGrid needs the mesh and materials that
 * Awake creates. It also sets cellLength, which OnPointerClick uses to turn a click into the cell
 * coordinates passed to OnClick. Each frame, Update gives both materials the screen-space corners
 * of view as _Mask.
 */
using DalvaRen.Utils;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;

namespace DalvaRen.UI
{
    [RequireComponent(typeof(MeshRenderer)), RequireComponent(typeof(MeshFilter))]
    public class GridMesh : MonoBehaviour, IPointerClickHandler
    {
        public delegate void ClickEvent(IntVector2 pos);
        public RectTransform view;
        public event ClickEvent OnClick;
        public float cellLength = -1;

        Material mal;
        Material[] mals;
        Mesh mesh;
        List<Vector3> verticies = new List<Vector3>();
        List<int> indicies = new List<int>();
        List<int> triangle = new List<int>();
        Vector3[] corners = new Vector3[4];

        void Awake()
        {
            mal = new Material(Shader.Find("3dnes/UIOverlay"));
            mal.renderQueue = 3000;
            // The second material is a copy, so each submesh can get its own color. Material 0
            // draws submesh 0 and material 1 draws submesh 1.
            mals = new Material[] { mal, new Material(mal) };

            GetComponent<MeshRenderer>().materials = mals;

            mesh = new Mesh();
            gameObject.GetComponent<MeshFilter>().mesh = mesh;
        }

        /// <summary>
        /// Draw Grid Line.
        /// </summary>
        /// <param name="_length">1 cell size in mesh local</param>
        public void DrawGrid(float _length = 16)
        {
            cellLength = _length;
            int num = 0;
            Vector2 size = GetComponent<RectTransform>().rect.size;
            // Gives the size in cells. For a 100 by 50 rect with length 16, cell is (6.25, 3.125).
            // The loops then draw vertical lines at x = 16 to 96 and horizontal lines at y = 16,
            // 32 and 48.
            Vector2 cell = size / cellLength;

            verticies.Clear();
            indicies.Clear();
            triangle.Clear();
            // 直線
            for (int i = 1; i < cell.x; i++)
            {
                verticies.Add(new Vector3(i * cellLength, 0, 0));
                verticies.Add(new Vector3(i * cellLength, size.y, 0));
                indicies.Add(num++);
                indicies.Add(num++);
            }

            // 橫線
            for (int i = 1; i < cell.y; i++)
            {
                verticies.Add(new Vector3(0, i * cellLength, 0));
                verticies.Add(new Vector3(size.x, i * cellLength, 0));
                indicies.Add(num++);
                indicies.Add(num++);
            }

            // 背景
            verticies.Add(new Vector3(0, 0, -1));
            verticies.Add(new Vector3(0, size.y, -1));
            verticies.Add(new Vector3(size.x, size.y, -1));
            verticies.Add(new Vector3(size.x, 0, -1));
            // num has counted every line vertex, so here it points at the first of the four
            // background vertices.
            triangle.Add(num);
            triangle.Add(num + 2);
            triangle.Add(num + 1);
            triangle.Add(num);
            triangle.Add(num + 2);
            triangle.Add(num + 3);
            mesh.Clear();
            mesh.subMeshCount = 2;
            mesh.SetVertices(verticies);

            mesh.SetIndices(triangle.ToArray(), MeshTopology.Triangles, 0);

            mesh.SetIndices(indicies.ToArray(), MeshTopology.Lines, 1);

            mals[0].color = Color.white;
            mals[1].color = Color.black;
        }

        void Update()
        {
            view.GetWorldCorners(corners);
            for (int i = 0; i < corners.Length; i++)
            {
                corners[i] = Camera.main.WorldToScreenPoint(corners[i]);
            }

            // GetWorldCorners puts the bottom-left corner at index 0 and the top-right at index 2,
            // so the mask is (minX, minY, maxX, maxY) in screen pixels.
            var v4 = new Vector4(corners[0].x, corners[0].y, corners[2].x, corners[2].y);
            mals[0].SetVector("_Mask", v4);
            mals[1].SetVector("_Mask", v4);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            Vector2 localClick;
            RectTransformUtility.ScreenPointToLocalPointInRectangle(GetComponent<RectTransform>(),
                eventData.position, Camera.main, out localClick);
            // Dividing the local point by cellLength gives the cell position. For example, (40,
            // 20) with length 16 becomes (2.5, 1.25) before IntVector2 is built from it.
            OnClick.Invoke(new IntVector2(localClick / cellLength));
        }
    }
}
