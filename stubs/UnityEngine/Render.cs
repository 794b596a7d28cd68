// Stand-in for Unity's rendering objects (Mesh, Material, Shader, MaterialPropertyBlock, Renderer, MeshFilter, LineRenderer, Camera,
// Light, RenderSettings, Graphics, Canvas, CanvasGroup, RectTransformUtility, TextAsset, Resources): they keep what is set on them
// (Mesh really recalculates normals and bounds); nothing is drawn.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }
    public enum CameraClearFlags { Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4 }
    public enum RenderMode { ScreenSpaceOverlay, ScreenSpaceCamera, WorldSpace }

    public sealed class Mesh : Object
    {
        Vector3[] m_Vertices = new Vector3[0], m_Normals = new Vector3[0];
        Vector2[] m_UV = new Vector2[0];
        Color[] m_Colors = new Color[0];
        List<(int[] idx, MeshTopology topo)> m_Sub = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) };
        public Bounds bounds { get; set; }
        public IndexFormat indexFormat { get; set; }
        /// <summary>
        /// Always true in this stub, whereas in Unity a mesh imported without read/write access
        /// reports false.
        /// </summary>
        public bool isReadable => true;
        public Mesh() { }
        internal override Object CloneObject()
        {
            var m = (Mesh)base.CloneObject();
            m.m_Vertices = (Vector3[])m_Vertices.Clone(); m.m_Normals = (Vector3[])m_Normals.Clone();
            m.m_UV = (Vector2[])m_UV.Clone(); m.m_Colors = (Color[])m_Colors.Clone();
            m.m_Sub = m_Sub.Select(s => ((int[])s.idx.Clone(), s.topo)).ToList();
            return m;
        }
        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set => m_Vertices = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = (Vector3[])(value ?? new Vector3[0]).Clone(); }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = (Vector2[])(value ?? new Vector2[0]).Clone(); }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = (Color[])(value ?? new Color[0]).Clone(); }
        public int[] triangles
        {
            get => m_Sub.Where(s => s.topo == MeshTopology.Triangles).SelectMany(s => s.idx).ToArray();
            set { m_Sub = new List<(int[], MeshTopology)> { ((int[])value.Clone(), MeshTopology.Triangles) }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => m_Sub.Count;
            set { while (m_Sub.Count < value) m_Sub.Add((new int[0], MeshTopology.Triangles)); if (m_Sub.Count > value) m_Sub.RemoveRange(value, m_Sub.Count - value); }
        }
        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_UV = new Vector2[0]; m_Colors = new Color[0];
            m_Sub = new List<(int[], MeshTopology)> { (new int[0], MeshTopology.Triangles) }; bounds = default;
        }
        public void SetVertices(List<Vector3> inVertices) => m_Vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => m_Vertices = (Vector3[])inVertices.Clone();
        public void GetVertices(List<Vector3> v) { v.Clear(); v.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> n) => m_Normals = n.ToArray();
        public void SetNormals(Vector3[] n) => m_Normals = (Vector3[])n.Clone();
        public void GetNormals(List<Vector3> n) { n.Clear(); n.AddRange(m_Normals); }
        /// <summary>
        /// Only channel 0 is kept and other channels are dropped, while Unity stores UV channels 0
        /// to 7.
        /// </summary>
        public void SetUVs(int channel, List<Vector2> uvs) { if (channel == 0) m_UV = uvs.ToArray(); }
        
        /// <summary>
        /// Channels other than 0 always give an empty list in this stub, unlike Unity, which
        /// returns what was set on that channel.
        /// </summary>
        public void GetUVs(int channel, List<Vector2> uvs) { uvs.Clear(); if (channel == 0) uvs.AddRange(m_UV); }
        public void SetTriangles(int[] tris, int submesh) => SetTriangles(tris, submesh, true);
        public void SetTriangles(int[] tris, int submesh, bool calculateBounds) => SetIndices(tris, MeshTopology.Triangles, submesh, calculateBounds);
        public int[] GetTriangles(int submesh) => m_Sub[submesh].topo == MeshTopology.Triangles ? (int[])m_Sub[submesh].idx.Clone() : new int[0];
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetIndices(indices, topology, submesh, true);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh, bool calculateBounds)
        {
            if (submesh >= m_Sub.Count) throw new IndexOutOfRangeException("Failed setting triangles. Submesh index is out of bounds.");
            m_Sub[submesh] = ((int[])indices.Clone(), topology);
            if (calculateBounds) RecalculateBounds();
        }
        public void SetIndices(List<int> indices, MeshTopology topology, int submesh, bool calculateBounds = true) => SetIndices(indices.ToArray(), topology, submesh, calculateBounds);
        public void SetTriangles(List<int> tris, int submesh) => SetIndices(tris.ToArray(), MeshTopology.Triangles, submesh, true);
        public int[] GetIndices(int submesh) => (int[])m_Sub[submesh].idx.Clone();
        public void GetIndices(List<int> indices, int submesh) { indices.Clear(); indices.AddRange(m_Sub[submesh].idx); }
        public SubMeshDescriptor GetSubMesh(int index) => new SubMeshDescriptor(0, m_Sub[index].idx.Length, m_Sub[index].topo);
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (var v in m_Vertices) b.Encapsulate(v);
            bounds = b;
        }
        public void RecalculateNormals()
        {
            var n = new Vector3[m_Vertices.Length];
            foreach (var s in m_Sub)
            {
                if (s.topo != MeshTopology.Triangles) continue;
                for (int i = 0; i + 2 < s.idx.Length; i += 3)
                {
                    int a = s.idx[i], b = s.idx[i + 1], c = s.idx[i + 2];
                    var f = Vector3.Cross(m_Vertices[b] - m_Vertices[a], m_Vertices[c] - m_Vertices[a]);
                    n[a] += f; n[b] += f; n[c] += f;
                }
            }
            for (int i = 0; i < n.Length; i++) n[i] = n[i].normalized;
            m_Normals = n;
        }
    }

    public sealed class Shader : Object
    {
        static readonly Dictionary<string, int> s_Ids = new Dictionary<string, int>();
        static readonly Dictionary<string, Shader> s_Shaders = new Dictionary<string, Shader>();
        internal static readonly Dictionary<string, object> s_Globals = new Dictionary<string, object>();
        public int renderQueue { get; set; } = 2000;
        /// <summary>Every name gives a shader (the same one for the same name).</summary>
        public static Shader Find(string name) { lock (s_Shaders) { if (!s_Shaders.TryGetValue(name, out var s)) s_Shaders[name] = s = new Shader { name = name }; return s; } }
        public static int PropertyToID(string name) { lock (s_Ids) { if (!s_Ids.TryGetValue(name, out var id)) s_Ids[name] = id = s_Ids.Count + 1; return id; } }
        internal static string IdToName(int id) { lock (s_Ids) return s_Ids.FirstOrDefault(p => p.Value == id).Key ?? "#" + id; }
        public static void SetGlobalFloat(string name, float value) => s_Globals[name] = value;
        public static void SetGlobalFloat(int id, float value) => s_Globals[IdToName(id)] = value;
        public static void SetGlobalVector(string name, Vector4 value) => s_Globals[name] = value;
        public static void SetGlobalVector(int id, Vector4 value) => s_Globals[IdToName(id)] = value;
    }

    /// <summary>Shared property bag of Material and MaterialPropertyBlock: values kept by name.</summary>
    public class PropertyBag
    {
        internal Dictionary<string, object> m_Props = new Dictionary<string, object>();
        internal T Get<T>(string n, T def) => m_Props.TryGetValue(n, out var v) && v is T t ? t : def;
        public void SetFloat(string name, float value) => m_Props[name] = value;
        public void SetFloat(int nameID, float value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetInt(string name, int value) => m_Props[name] = (float)value;
        public void SetInt(int nameID, int value) => m_Props[Shader.IdToName(nameID)] = (float)value;
        public void SetColor(string name, Color value) => m_Props[name] = value;
        public void SetColor(int nameID, Color value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetVector(string name, Vector4 value) => m_Props[name] = value;
        public void SetVector(int nameID, Vector4 value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetMatrix(string name, Matrix4x4 value) => m_Props[name] = value;
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Props[Shader.IdToName(nameID)] = value;
        public void SetTexture(string name, Texture value) => m_Props[name] = value;
        public void SetTexture(int nameID, Texture value) => m_Props[Shader.IdToName(nameID)] = value;
        public float GetFloat(string name) => m_Props.TryGetValue(name, out var v) && v is float f ? f : 0f;
        public float GetFloat(int nameID) => GetFloat(Shader.IdToName(nameID));
        public int GetInt(string name) => (int)GetFloat(name);
        public Color GetColor(string name) => m_Props.TryGetValue(name, out var v) ? v is Color c ? c : v is Vector4 w ? (Color)w : default : default;
        public Color GetColor(int nameID) => GetColor(Shader.IdToName(nameID));
        public Vector4 GetVector(string name) => m_Props.TryGetValue(name, out var v) ? v is Vector4 w ? w : v is Color c ? (Vector4)c : default : default;
        public Vector4 GetVector(int nameID) => GetVector(Shader.IdToName(nameID));
        public Matrix4x4 GetMatrix(string name) => Get(name, Matrix4x4.identity);
        public Texture GetTexture(string name) => Get<Texture>(name, null);
        public Texture GetTexture(int nameID) => GetTexture(Shader.IdToName(nameID));
    }

    public sealed class MaterialPropertyBlock
    {
        readonly PropertyBag m_Bag = new PropertyBag();
        public bool isEmpty => m_Bag.m_Props.Count == 0;
        public void Clear() => m_Bag.m_Props.Clear();
        public void SetFloat(string name, float value) => m_Bag.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => m_Bag.SetFloat(nameID, value);
        public void SetInt(string name, int value) => m_Bag.SetInt(name, value);
        public void SetColor(string name, Color value) => m_Bag.SetColor(name, value);
        public void SetColor(int nameID, Color value) => m_Bag.SetColor(nameID, value);
        public void SetVector(string name, Vector4 value) => m_Bag.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Bag.SetVector(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => m_Bag.SetMatrix(name, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Bag.SetMatrix(nameID, value);
        public void SetTexture(string name, Texture value) => m_Bag.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => m_Bag.SetTexture(nameID, value);
        public float GetFloat(string name) => m_Bag.GetFloat(name);
        public float GetFloat(int nameID) => m_Bag.GetFloat(nameID);
        public Vector4 GetVector(string name) => m_Bag.GetVector(name);
        public Vector4 GetVector(int nameID) => m_Bag.GetVector(nameID);
        public Color GetColor(string name) => m_Bag.GetColor(name);
        public Matrix4x4 GetMatrix(string name) => m_Bag.GetMatrix(name);
        public Texture GetTexture(string name) => m_Bag.GetTexture(name);
        internal void CopyFrom(MaterialPropertyBlock o) { m_Bag.m_Props = new Dictionary<string, object>(o.m_Bag.m_Props); }
    }

    public class Material : Object
    {
        PropertyBag m_Bag = new PropertyBag();
        readonly HashSet<string> m_Keywords = new HashSet<string>();
        public Shader shader { get; set; }
        public int renderQueue { get; set; } = -1;
        public bool enableInstancing { get; set; }
        public Material(Shader shader) { this.shader = shader; name = shader?.name; }
        public Material(Material source) { shader = source.shader; renderQueue = source.renderQueue; enableInstancing = source.enableInstancing; name = source.name; m_Bag.m_Props = new Dictionary<string, object>(source.m_Bag.m_Props); m_Keywords = new HashSet<string>(source.m_Keywords); }
        internal override Object CloneObject() => new Material(this);
        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        /// <summary>
        /// Reports only properties that were set on this material. Unity answers from the shader's
        /// declared properties, so a property the shader has but that was never set gives false
        /// here.
        /// </summary>
        public bool HasProperty(string name) => m_Bag.m_Props.ContainsKey(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.IdToName(nameID));
        public void SetFloat(string name, float value) => m_Bag.SetFloat(name, value);
        public void SetFloat(int nameID, float value) => m_Bag.SetFloat(nameID, value);
        public void SetInt(string name, int value) => m_Bag.SetInt(name, value);
        public void SetInt(int nameID, int value) => m_Bag.SetInt(nameID, value);
        public void SetColor(string name, Color value) => m_Bag.SetColor(name, value);
        public void SetColor(int nameID, Color value) => m_Bag.SetColor(nameID, value);
        public void SetVector(string name, Vector4 value) => m_Bag.SetVector(name, value);
        public void SetVector(int nameID, Vector4 value) => m_Bag.SetVector(nameID, value);
        public void SetMatrix(string name, Matrix4x4 value) => m_Bag.SetMatrix(name, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => m_Bag.SetMatrix(nameID, value);
        public void SetTexture(string name, Texture value) => m_Bag.SetTexture(name, value);
        public void SetTexture(int nameID, Texture value) => m_Bag.SetTexture(nameID, value);
        public float GetFloat(string name) => m_Bag.GetFloat(name);
        public float GetFloat(int nameID) => m_Bag.GetFloat(nameID);
        public int GetInt(string name) => m_Bag.GetInt(name);
        public Color GetColor(string name) => m_Bag.GetColor(name);
        public Color GetColor(int nameID) => m_Bag.GetColor(nameID);
        public Vector4 GetVector(string name) => m_Bag.GetVector(name);
        public Vector4 GetVector(int nameID) => m_Bag.GetVector(nameID);
        public Matrix4x4 GetMatrix(string name) => m_Bag.GetMatrix(name);
        public Texture GetTexture(string name) => m_Bag.GetTexture(name);
        public Texture GetTexture(int nameID) => m_Bag.GetTexture(nameID);
    }

    public class Renderer : Component
    {
        Material[] m_Materials = new Material[0];
        MaterialPropertyBlock m_Block;
        bool m_Instanced;
        public bool enabled { get; set; } = true;
        public bool receiveShadows { get; set; } = true;
        public ShadowCastingMode shadowCastingMode { get; set; } = ShadowCastingMode.On;
        /// <summary>
        /// Only scale is applied to the mesh bounds and rotation is ignored, unlike Unity, whose
        /// world bounds enclose the rotated box.
        /// </summary>
        public Bounds bounds { get { var mf = GetComponent<MeshFilter>(); var m = mf != null ? mf.sharedMesh : null; return m == null ? new Bounds(transform.position, Vector3.zero) : new Bounds(transform.TransformPoint(m.bounds.center), Vector3.Scale(m.bounds.size, transform.lossyScale)); } }
        public Material sharedMaterial { get => m_Materials.Length > 0 ? m_Materials[0] : null; set { if (m_Materials.Length == 0) m_Materials = new Material[1]; else m_Materials = (Material[])m_Materials.Clone(); m_Materials[0] = value; m_Instanced = false; } }
        /// <summary>As in Unity, the first read gives this renderer its own copies of the materials.</summary>
        public Material material
        {
            get { Instance(); return sharedMaterial; }
            set { sharedMaterial = value; m_Instanced = true; }
        }
        public Material[] materials { get { Instance(); return (Material[])m_Materials.Clone(); } set { m_Materials = (Material[])value.Clone(); m_Instanced = true; } }
        void Instance()
        {
            if (m_Instanced) return;
            m_Instanced = true;
            m_Materials = m_Materials.Select(m => m == null ? null : new Material(m) { name = m.name + " (Instance)" }).ToArray();
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties) { if (properties == null) m_Block = null; else { m_Block = new MaterialPropertyBlock(); m_Block.CopyFrom(properties); } }
        /// <summary>
        /// The material index is ignored and the block applies to the whole renderer, unlike Unity,
        /// which keeps a block for each material.
        /// </summary>
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) { dest.Clear(); if (m_Block != null) dest.CopyFrom(m_Block); }
    }
    public class MeshRenderer : Renderer { }
    public sealed class MeshFilter : Component
    {
        Mesh m_Mesh;
        bool m_Own;
        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; m_Own = false; } }
        /// <summary>As in Unity, the first read of a shared mesh makes this filter's own copy.</summary>
        public Mesh mesh
        {
            get { if (m_Mesh == null) { m_Mesh = new Mesh(); m_Own = true; } else if (!m_Own) { m_Mesh = Instantiate(m_Mesh); m_Own = true; } return m_Mesh; }
            set { m_Mesh = value; m_Own = true; }
        }
    }
    public class LineRenderer : Renderer
    {
        Vector3[] m_Pos = new Vector3[0];
        public int positionCount { get => m_Pos.Length; set => Array.Resize(ref m_Pos, value); }
        public void SetPosition(int index, Vector3 position) => m_Pos[index] = position;
    }

    public sealed class Camera : Behaviour
    {
        internal static Camera s_Main;
        static readonly List<Camera> s_All = new List<Camera>();
        public Camera() { s_All.Add(this); }
        internal override Object CloneObject() { var c = base.CloneObject(); s_All.Add((Camera)c); return c; }
        /// <summary>The first enabled camera whose GameObject is tagged MainCamera (a stand-in created by the player otherwise).</summary>
        public static Camera main => s_All.FirstOrDefault(c => Alive(c) && c.isActiveAndEnabled && c.gameObject.tag == "MainCamera");
        public CameraClearFlags clearFlags { get; set; } = CameraClearFlags.Skybox;
        public Color backgroundColor { get; set; } = new Color(0.19f, 0.3f, 0.47f, 0f);
        public int cullingMask { get; set; } = -1;
        public float fieldOfView { get; set; } = 60f;
        public float nearClipPlane { get; set; } = 0.3f;
        public float farClipPlane { get; set; } = 1000f;
        public float depth { get; set; }
        public RenderTexture targetTexture { get; set; }
        public Rect rect { get; set; } = new Rect(0, 0, 1, 1);
        public int pixelWidth => targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width);
        public int pixelHeight => targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height);
        /// <summary>
        /// The setter ignores its value, so aspect always follows the pixel size. In Unity, setting
        /// aspect overrides it until ResetAspect is called.
        /// </summary>
        public float aspect { get => pixelHeight == 0 ? 1f : (float)pixelWidth / pixelHeight; set { } }
        public Matrix4x4 worldToCameraMatrix => Matrix4x4.Scale(new Vector3(1, 1, -1)) * transform.worldToLocalMatrix;
        /// <summary>
        /// The setter ignores its value. Unity lets a custom projection matrix be set and uses it
        /// until ResetProjectionMatrix is called.
        /// </summary>
        public Matrix4x4 projectionMatrix { get => Matrix4x4.Perspective(fieldOfView, aspect, nearClipPlane, farClipPlane); set { } }
        public Vector3 WorldToScreenPoint(Vector3 p)
        {
            var c = worldToCameraMatrix.MultiplyPoint(p);
            var v = projectionMatrix * new Vector4(c.x, c.y, c.z, 1f);
            float w = v.w == 0 ? 1e-6f : v.w;
            return new Vector3((v.x / w * 0.5f + 0.5f) * pixelWidth, (v.y / w * 0.5f + 0.5f) * pixelHeight, -c.z);
        }
        public Vector3 ScreenToWorldPoint(Vector3 p)
        {
            float t = Mathf.Tan(fieldOfView * Mathf.Deg2Rad / 2f);
            var local = new Vector3((p.x / pixelWidth * 2f - 1f) * t * aspect * p.z, (p.y / pixelHeight * 2f - 1f) * t * p.z, p.z);
            return transform.TransformPoint(local);
        }
        public Ray ScreenPointToRay(Vector3 p)
        {
            var far = ScreenToWorldPoint(new Vector3(p.x, p.y, 1f));
            return new Ray(transform.position, far - transform.position);
        }
        /// <summary>
        /// Empty body, so nothing is rendered, whereas Unity renders the camera with the
        /// replacement shader.
        /// </summary>
        public void RenderWithShader(Shader shader, string replacementTag) { }
    }

    public sealed class Light : Behaviour
    {
        public Color color { get; set; } = Color.white;
        public float intensity { get; set; } = 1f;
        public int cullingMask { get; set; } = -1;
        public float shadowStrength { get; set; } = 1f;
        public float shadowBias { get; set; } = 0.05f;
        public float shadowNormalBias { get; set; } = 0.4f;
    }

    public static class RenderSettings
    {
        public static Material skybox { get; set; }
        public static float ambientIntensity { get; set; } = 1f;
    }

    public static class Graphics
    {
        public static void Blit(Texture source, RenderTexture dest) => dest?.Blit(source);
    }

    public sealed class Canvas : Behaviour
    {
        public RenderMode renderMode { get; set; }
        public Camera worldCamera { get; set; }
        public float planeDistance { get; set; } = 100f;
        public float scaleFactor { get; set; } = 1f;
        public Canvas rootCanvas { get { Canvas r = this; for (var t = transform.parent; t != null; t = t.parent) { var c = t.GetComponent<Canvas>(); if (c != null) r = c; } return r; } }
    }

    public static class RectTransformUtility
    {
        static Vector3 World(Camera cam, Vector2 screenPoint, RectTransform rect)
        {
            if (cam == null) return new Vector3(screenPoint.x, screenPoint.y, 0);
            var ray = cam.ScreenPointToRay(screenPoint);
            var plane = new Plane(rect.rotation * Vector3.back, rect.position);
            return plane.Raycast(ray, out float d) ? ray.GetPoint(d) : new Vector3(float.NaN, float.NaN, float.NaN);
        }
        public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
        {
            var w = World(cam, screenPoint, rect);
            if (float.IsNaN(w.x)) { localPoint = Vector2.zero; return false; }
            localPoint = rect.InverseTransformPoint(w);
            return true;
        }
    }

    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = System.Text.Encoding.UTF8.GetBytes(text ?? ""); }
        public TextAsset(byte[] bytes) { m_Bytes = bytes ?? new byte[0]; }
        public byte[] bytes => m_Bytes;
        public string text => System.Text.Encoding.UTF8.GetString(m_Bytes);
        public override string ToString() => text;
    }

    /// <summary>No asset database: Load finds nothing unless the host put the asset in with Add.</summary>
}

namespace UnityEngine.Rendering
{
    public enum ShadowCastingMode { Off, On, TwoSided, ShadowsOnly }
    public enum IndexFormat { UInt16, UInt32 }
    [Flags] public enum CopyTextureSupport { None = 0, Basic = 1, Copy3D = 2, DifferentTypes = 4, TextureToRT = 8, RTToTexture = 16 }
    public struct SubMeshDescriptor
    {
        public int indexStart, indexCount, baseVertex, firstVertex, vertexCount;
        public MeshTopology topology;
        public Bounds bounds;
        public SubMeshDescriptor(int indexStart, int indexCount, MeshTopology topology = MeshTopology.Triangles) : this() { this.indexStart = indexStart; this.indexCount = indexCount; this.topology = topology; }
    }
}
