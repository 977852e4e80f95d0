// Stand-in for UnityEngine's renderers, MeshFilter, Mesh, Sprite and Gradient (Unity engine, not available here): they keep their materials, property blocks, meshes and settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        // Materials this renderer instanced itself (not copied by Instantiate, as in Unity).
        readonly HashSet<Material> owned = new HashSet<Material>();

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }

        public Material sharedMaterial
        {
            get => m_Materials.Length > 0 ? m_Materials[0] : null;
            set { if (m_Materials.Length == 0) m_Materials = new Material[1]; m_Materials[0] = value; }
        }
        public Material[] sharedMaterials { get => (Material[])m_Materials.Clone(); set => m_Materials = value != null ? (Material[])value.Clone() : new Material[0]; }
        public void GetSharedMaterials(List<Material> m) { m.Clear(); m.AddRange(m_Materials); }

        // As in Unity: the first access gives this renderer its own copy of the shared material.
        Material Instance(int i)
        {
            Material shared = m_Materials[i];
            if (shared && owned.Contains(shared)) return shared;
            Material copy = shared ? new Material(shared) { name = shared.name + " (Instance)" } : new Material(Shader.Find("Standard")) { name = "Default-Material (Instance)" };
            owned.Add(copy);
            m_Materials[i] = copy;
            return copy;
        }
        public Material material
        {
            get { if (m_Materials.Length == 0) m_Materials = new Material[1]; return Instance(0); }
            set { sharedMaterial = value; if (value) owned.Add(value); }
        }
        public Material[] materials
        {
            get { for (int i = 0; i < m_Materials.Length; i++) Instance(i); return (Material[])m_Materials.Clone(); }
            set { sharedMaterials = value; foreach (Material m in m_Materials) if (m) owned.Add(m); }
        }

        // A copy of the property block last set (not copied by Instantiate, as in Unity); getting it replaces what dest held.
        Dictionary<string, object> block = new Dictionary<string, object>();
        public void SetPropertyBlock(MaterialPropertyBlock properties) => block = new Dictionary<string, object>(properties.values);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.values = new Dictionary<string, object>(block);

        // World-space box: the local mesh box carried through the transform, or a point at the position.
        internal virtual Bounds? LocalBounds() => null;
        internal virtual Bounds WorldBounds()
        {
            Bounds? local = LocalBounds();
            return local == null ? new Bounds(transform.position, Vector3.zero) : ToWorld(local.Value, transform.localToWorldMatrix);
        }
        public Bounds bounds => WorldBounds();
        internal static Bounds ToWorld(Bounds local, Matrix4x4 m)
        {
            Vector3 min = local.min, max = local.max;
            var result = new Bounds(m.MultiplyPoint3x4(min), Vector3.zero);
            for (int i = 1; i < 8; i++)
                result.Encapsulate(m.MultiplyPoint3x4(new Vector3((i & 1) != 0 ? max.x : min.x, (i & 2) != 0 ? max.y : min.y, (i & 4) != 0 ? max.z : min.z)));
            return result;
        }
    }

    public partial class MeshRenderer : Renderer
    {
        internal override Bounds? LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter && filter.sharedMesh ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public partial class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] Gradient m_Gradient = new Gradient();

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        // Read and written as a copy, as in Unity.
        public Gradient colorGradient { get => m_Gradient.Copy(); set => m_Gradient = value != null ? value.Copy() : new Gradient(); }

        internal override Bounds? LocalBounds()
        {
            if (m_Positions.Length == 0) return null;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            return b;
        }
        /// <summary>
        /// The positions are taken as world space and the transform is never applied; that matches
        /// Unity only while the line uses world space, its default.
        /// </summary>
        internal override Bounds WorldBounds()
        {
            Bounds? b = LocalBounds();
            if (b == null) return new Bounds(transform.position, Vector3.zero);
            return b.Value;
        }
    }

    public partial class SpriteRenderer : Renderer { }

    public partial class MeshFilter : Component
    {
        [SerializeField] Mesh m_Mesh;
        Mesh owned;

        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        // As in Unity: the first access gives this filter its own copy of the shared mesh (a new one when there is none).
        public Mesh mesh
        {
            get
            {
                if (m_Mesh && ReferenceEquals(m_Mesh, owned)) return m_Mesh;
                var copy = new Mesh();
                if (m_Mesh) { copy.CopyFrom(m_Mesh); copy.name = m_Mesh.name + " Instance"; }
                return owned = m_Mesh = copy;
            }
            set { m_Mesh = owned = value; }
        }
    }

    public partial class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0];
        [SerializeField] int[] m_Triangles = new int[0];
        [SerializeField] Bounds m_Bounds;

        public Mesh() { }

        internal void CopyFrom(Mesh other)
        {
            m_Vertices = (Vector3[])other.m_Vertices.Clone(); m_Normals = (Vector3[])other.m_Normals.Clone();
            m_UV = (Vector2[])other.m_UV.Clone(); m_Triangles = (int[])other.m_Triangles.Clone();
            m_Bounds = other.m_Bounds;
        }

        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        // Three vertex indices a triangle (the mesh collider's faces).
        public int[] triangles { get => (int[])m_Triangles.Clone(); set => m_Triangles = value != null ? (int[])value.Clone() : new int[0]; }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }

        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
    }

    public partial class Sprite : Object
    {
        Sprite() { }
    }

    [Serializable]
    public partial struct GradientColorKey
    {
        public float time;
        /// <summary>
        /// The colour is dropped and only the time is kept, so no gradient here holds colours;
        /// Unity's key stores the colour.
        /// </summary>
        public GradientColorKey(Color col, float time) { this.time = time; }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float time;
        /// <summary>
        /// The alpha is dropped and only the time is kept; Unity's key stores the alpha.
        /// </summary>
        public GradientAlphaKey(float alpha, float time) { this.time = time; }
    }

    [Serializable]
    public partial class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = Sorted(value, k => k.time); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = Sorted(value, k => k.time); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        static T[] Sorted<T>(T[] keys, Func<T, float> time) => keys == null ? new T[0] : keys.OrderBy(time).ToArray();
        internal Gradient Copy() => new Gradient { m_ColorKeys = (GradientColorKey[])m_ColorKeys.Clone(), m_AlphaKeys = (GradientAlphaKey[])m_AlphaKeys.Clone() };
    }
}
