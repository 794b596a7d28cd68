using System.Collections.Generic;
using UnityEngine;

namespace DalvaRen.Engine3D
{
    /// <summary>
    /// The mesh of one tile of a pattern: its 8x8 block of the pattern texture extruded from
    /// z = 0 (front) to z = depth. Units are pixels, origin at the block's bottom-left corner.
    /// UVs are texel positions in the pattern texture over uvScale (1 / atlas slice size).
    /// Positions are multiplied by stretch at the end.
    /// </summary>
    public class Tile3D
    {
        public Mesh mesh;

        static readonly List<Vector3> verts = new List<Vector3>();
        static readonly List<Vector3> normals = new List<Vector3>();
        static readonly List<Vector2> uvs = new List<Vector2>();
        static readonly List<int> tris = new List<int>();
        static readonly bool[] done = new bool[64];
        static readonly Vector2[] poly = new Vector2[8];
        static readonly bool[] border = new bool[8];

        TextureData tex;
        int tx, ty, emptyColor;
        float uvScale;

        public void Build(TextureData tex, int tx, int ty, int depth, RenderAlgo algo, int emptyColor, float uvScale, Vector3 stretch)
        {
            this.tex = tex;
            this.tx = tx;
            this.ty = ty;
            this.emptyColor = emptyColor;
            this.uvScale = uvScale;
            verts.Clear();
            normals.Clear();
            uvs.Clear();
            tris.Clear();
            if (algo == RenderAlgo.MARCHING)
                March(depth);
            else
                Greedy(depth, algo == RenderAlgo.GREEDY_MULTICOLOR);
            for (int i = 0; i < verts.Count; i++) verts[i] = Vector3.Scale(verts[i], stretch);
            if (mesh == null) mesh = new Mesh();
            mesh.Clear();
            mesh.SetVertices(verts);
            mesh.SetNormals(normals);
            mesh.SetUVs(0, uvs);
            mesh.SetTriangles(tris, 0);
            mesh.RecalculateBounds();
        }

        // Pixel value inside the block, -1 where the pixel is empty or outside the block.
        int Value(int x, int y)
        {
            if (x < 0 || y < 0 || x > 7 || y > 7 || tx + x >= tex.w || ty + y >= tex.h || !tex.IsSolid(tx + x, ty + y, emptyColor)) return -1;
            return tex.GetPixel(tx + x, ty + y);
        }

        // Merges pixels of one kind (any solid pixel, or one colour when multicolor) into
        // rectangles, widest run first, and extrudes each rectangle into a closed box.
        void Greedy(int depth, bool multicolor)
        {
            System.Array.Clear(done, 0, done.Length);
            for (int y = 0; y < 8; y++)
            {
                for (int x = 0; x < 8; x++)
                {
                    int v = Value(x, y);
                    if (v < 0 || done[y * 8 + x]) continue;
                    int w = 1, h = 1;
                    while (Same(x + w, y, v, multicolor)) w++;
                    while (y + h < 8)
                    {
                        int i = 0;
                        while (i < w && Same(x + i, y + h, v, multicolor)) i++;
                        if (i < w) break;
                        h++;
                    }
                    for (int j = 0; j < h; j++)
                        for (int i = 0; i < w; i++)
                            done[(y + j) * 8 + x + i] = true;
                    AddBox(x, y, x + w, y + h, depth);
                }
            }
        }

        bool Same(int x, int y, int v, bool multicolor)
        {
            int c = Value(x, y);
            return c >= 0 && !done[y * 8 + x] && (!multicolor || c == v);
        }

        void AddBox(int x0, int y0, int x1, int y1, int d)
        {
            float w = x1 - x0, h = y1 - y0;
            var lo = new Vector2(x0 + 0.5f, y0 + 0.5f);
            var hi = new Vector2(x1 - 0.5f, y1 - 0.5f);
            AddQuad(new Vector3(x0, y0, 0), new Vector3(w, 0, 0), new Vector3(0, h, 0), lo, hi, false);
            AddQuad(new Vector3(x1, y0, d), new Vector3(-w, 0, 0), new Vector3(0, h, 0), lo, hi, false);
            AddQuad(new Vector3(x0, y0, d), new Vector3(0, 0, -d), new Vector3(0, h, 0), lo, hi, true);
            AddQuad(new Vector3(x1, y0, 0), new Vector3(0, 0, d), new Vector3(0, h, 0), lo, hi, true);
            AddQuad(new Vector3(x1, y0, 0), new Vector3(-w, 0, 0), new Vector3(0, 0, d), lo, hi, true);
            AddQuad(new Vector3(x0, y1, 0), new Vector3(w, 0, 0), new Vector3(0, 0, d), lo, hi, true);
        }

        // Quad o, o+up, o+up+right, o+right, clockwise seen from outside; side faces take their
        // UVs from the nearest texel centres of the face's pixels.
        void AddQuad(Vector3 o, Vector3 right, Vector3 up, Vector2 lo, Vector2 hi, bool side)
        {
            int n = verts.Count;
            var normal = Vector3.Cross(up, right).normalized;
            AddVertex(o, normal, lo, hi, side);
            AddVertex(o + up, normal, lo, hi, side);
            AddVertex(o + up + right, normal, lo, hi, side);
            AddVertex(o + right, normal, lo, hi, side);
            tris.Add(n); tris.Add(n + 1); tris.Add(n + 2);
            tris.Add(n); tris.Add(n + 2); tris.Add(n + 3);
        }

        void AddVertex(Vector3 p, Vector3 normal, Vector2 lo, Vector2 hi, bool side)
        {
            verts.Add(p);
            normals.Add(normal);
            float u = side ? Mathf.Clamp(p.x, lo.x, hi.x) : p.x;
            float v = side ? Mathf.Clamp(p.y, lo.y, hi.y) : p.y;
            uvs.Add(new Vector2((tx + u) * uvScale, (ty + v) * uvScale));
        }

        /// <summary>
        /// Marching squares over the pixel centres, with empty samples around the block: each cell
        /// gives the convex polygon of its inside part (a saddle is taken as connected), drawn on
        /// the front and the back; each contour segment becomes a wall between them.
        /// </summary>
        void March(int d)
        {
            for (int j = -1; j < 8; j++)
            {
                for (int i = -1; i < 8; i++)
                {
                    int n = 0;
                    for (int c = 0; c < 4; c++)
                    {
                        // Corners counter-clockwise: bottom-left, bottom-right, top-right, top-left.
                        int ax = i + (c == 1 || c == 2 ? 1 : 0), ay = j + (c >= 2 ? 1 : 0);
                        int bx = i + (c == 0 || c == 1 ? 1 : 0), by = j + (c == 1 || c == 2 ? 1 : 0);
                        bool a = Value(ax, ay) >= 0, b = Value(bx, by) >= 0;
                        if (a)
                        {
                            border[n] = false;
                            poly[n++] = new Vector2(ax + 0.5f, ay + 0.5f);
                        }
                        if (a != b)
                        {
                            // The segment that leaves the inside starts at this edge's midpoint.
                            border[n] = a;
                            poly[n++] = new Vector2((ax + bx) * 0.5f + 0.5f, (ay + by) * 0.5f + 0.5f);
                        }
                    }
                    if (n < 3) continue;
                    AddPolygon(n, d);
                }
            }
        }

        void AddPolygon(int n, int d)
        {
            int f = verts.Count;
            for (int k = 0; k < n; k++) AddVertex(new Vector3(poly[k].x, poly[k].y, 0), Vector3.back, Vector2.zero, Vector2.zero, false);
            int b = verts.Count;
            for (int k = 0; k < n; k++) AddVertex(new Vector3(poly[k].x, poly[k].y, d), Vector3.forward, Vector2.zero, Vector2.zero, false);
            for (int k = 1; k < n - 1; k++)
            {
                tris.Add(f); tris.Add(f + k + 1); tris.Add(f + k);
                tris.Add(b); tris.Add(b + k); tris.Add(b + k + 1);
            }
            for (int k = 0; k < n; k++)
            {
                // From an exit midpoint the edge runs to the next midpoint along the contour, with
                // the inside on its left.
                var p = poly[k];
                var q = poly[(k + 1) % n];
                if (!border[k]) continue;
                var c = (p + q) * 0.5f;
                AddQuad(new Vector3(q.x, q.y, 0), new Vector3(p.x - q.x, p.y - q.y, 0), new Vector3(0, 0, d), c, c, true);
            }
        }
    }
}
