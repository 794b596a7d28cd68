/*
 * Turns a mesh inside out once, at Start: every normal is negated and every triangle's winding is
 * reversed, so faces render from the other side.
 */
using UnityEngine;

namespace DalvaRen.Utils
{
	[RequireComponent(typeof(MeshFilter))]
	public class ReverseNormals : MonoBehaviour
	{
	    // Use this for initialization
		private void Start ()
		{
			var filter = GetComponent (typeof(MeshFilter)) as MeshFilter;
			if (filter != null)
			{
				// MeshFilter.mesh gives this object its own mesh instance, so the shared asset
				// stays unchanged.
				Mesh mesh = filter.mesh;

				// Invert the mesh's normals
				Vector3[] normals = mesh.normals;
				for (int i = 0; i < normals.Length; i++)
					normals [i] = -normals [i];
				// The normals getter returns a copy, so the flipped array takes effect only once
				// it is assigned back.
				mesh.normals = normals;

				for (int m = 0; m < mesh.subMeshCount; m++)
				{
					int[] triangles = mesh.GetTriangles (m);
					for (int i = 0; i < triangles.Length; i += 3)
					{
						// Swapping the first two indices reverses the winding: (a, b, c) becomes
						// (b, a, c).
						int temp = triangles [i + 0];
						triangles [i + 0] = triangles [i + 1];
						triangles [i + 1] = temp;
					}
					mesh.SetTriangles (triangles, m);
				}
			}
		}
	}
}
