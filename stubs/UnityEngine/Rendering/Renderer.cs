// Stand-in for UnityEngine's renderers, MeshFilter, Mesh, Sprite and Gradient (Unity engine, not available here): they keep their materials, meshes and settings and draw nothing.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public partial class Renderer : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] Material[] m_Materials = new Material[0];
        [SerializeField] ShadowCastingMode m_CastShadows = ShadowCastingMode.On;
        [SerializeField] bool m_ReceiveShadows = true;
        [SerializeField] int m_SortingOrder, m_SortingLayerID;
        [SerializeField] LightProbeUsage m_LightProbeUsage = LightProbeUsage.BlendProbes;
        [SerializeField] ReflectionProbeUsage m_ReflectionProbeUsage = ReflectionProbeUsage.BlendProbes;
        [SerializeField] Transform m_ProbeAnchor;
        [SerializeField] GameObject m_LightProbeVolumeOverride;
        // Materials this renderer instanced itself (not copied by Instantiate, as in Unity).
        readonly HashSet<Material> owned = new HashSet<Material>();
        MaterialPropertyBlock block;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isVisible => false;
        public ShadowCastingMode shadowCastingMode { get => m_CastShadows; set => m_CastShadows = value; }
        public bool receiveShadows { get => m_ReceiveShadows; set => m_ReceiveShadows = value; }
        public int sortingOrder { get => m_SortingOrder; set => m_SortingOrder = value; }
        public int sortingLayerID { get => m_SortingLayerID; set => m_SortingLayerID = value; }
        public string sortingLayerName { get; set; } = "Default";
        public LightProbeUsage lightProbeUsage { get => m_LightProbeUsage; set => m_LightProbeUsage = value; }
        public ReflectionProbeUsage reflectionProbeUsage { get => m_ReflectionProbeUsage; set => m_ReflectionProbeUsage = value; }
        public Transform probeAnchor { get => m_ProbeAnchor; set => m_ProbeAnchor = value; }
        public GameObject lightProbeProxyVolumeOverride { get => m_LightProbeVolumeOverride; set => m_LightProbeVolumeOverride = value; }
        public bool forceRenderingOff { get; set; }
        public bool allowOcclusionWhenDynamic { get; set; } = true;
        public Matrix4x4 localToWorldMatrix => transform.localToWorldMatrix;
        public Matrix4x4 worldToLocalMatrix => transform.worldToLocalMatrix;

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
        public void GetMaterials(List<Material> m) { m.Clear(); m.AddRange(materials); }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            if (properties == null) { block = null; return; }
            block = block ?? new MaterialPropertyBlock();
            block.CopyFrom(properties);
        }
        public void SetPropertyBlock(MaterialPropertyBlock properties, int materialIndex) => SetPropertyBlock(properties);
        public void GetPropertyBlock(MaterialPropertyBlock dest) => dest.CopyFrom(block);
        public void GetPropertyBlock(MaterialPropertyBlock dest, int materialIndex) => dest.CopyFrom(block);
        public bool HasPropertyBlock() => block != null && !block.isEmpty;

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
        public Mesh additionalVertexStreams { get; set; }
        internal override Bounds? LocalBounds()
        {
            MeshFilter filter = GetComponent<MeshFilter>();
            return filter && filter.sharedMesh ? filter.sharedMesh.bounds : (Bounds?)null;
        }
    }

    public partial class SkinnedMeshRenderer : Renderer
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] Transform[] m_Bones = new Transform[0];
        [SerializeField] Transform m_RootBone;
        [SerializeField] Bounds m_LocalBounds;
        [SerializeField] bool m_UpdateWhenOffscreen;
        [SerializeField] List<float> m_BlendShapeWeights = new List<float>();

        public Mesh sharedMesh { get => m_Mesh; set { m_Mesh = value; if (value) m_LocalBounds = value.bounds; } }
        public Transform[] bones { get => (Transform[])m_Bones.Clone(); set => m_Bones = value ?? new Transform[0]; }
        public Transform rootBone { get => m_RootBone; set => m_RootBone = value; }
        public Bounds localBounds { get => m_LocalBounds; set => m_LocalBounds = value; }
        public bool updateWhenOffscreen { get => m_UpdateWhenOffscreen; set => m_UpdateWhenOffscreen = value; }
        public float GetBlendShapeWeight(int index) => index < m_BlendShapeWeights.Count ? m_BlendShapeWeights[index] : 0f;
        public void SetBlendShapeWeight(int index, float value)
        {
            while (m_BlendShapeWeights.Count <= index) m_BlendShapeWeights.Add(0f);
            m_BlendShapeWeights[index] = value;
        }
        public void BakeMesh(Mesh mesh) { if (m_Mesh) mesh.CopyFrom(m_Mesh); }
        internal override Bounds? LocalBounds() => m_Mesh || m_LocalBounds.size != Vector3.zero ? m_LocalBounds : (Bounds?)null;
    }

    public enum LineAlignment { View, TransformZ, Local = 1 }
    public enum LineTextureMode { Stretch, Tile, DistributePerSegment, RepeatPerSegment }

    public partial class LineRenderer : Renderer
    {
        [SerializeField] Vector3[] m_Positions = new Vector3[0];
        [SerializeField] bool m_UseWorldSpace = true, m_Loop;
        [SerializeField] float m_StartWidth = 1f, m_EndWidth = 1f, m_WidthMultiplier = 1f;
        [SerializeField] Gradient m_Gradient = new Gradient();
        [SerializeField] int m_CornerVertices, m_CapVertices;
        [SerializeField] LineAlignment m_Alignment;
        [SerializeField] LineTextureMode m_TextureMode;

        public int positionCount { get => m_Positions.Length; set => Array.Resize(ref m_Positions, Math.Max(0, value)); }
        public void SetPosition(int index, Vector3 position) => m_Positions[index] = position;
        public Vector3 GetPosition(int index) => m_Positions[index];
        public void SetPositions(Vector3[] positions) { for (int i = 0; i < positions.Length && i < m_Positions.Length; i++) m_Positions[i] = positions[i]; }
        public int GetPositions(Vector3[] positions)
        {
            int n = Math.Min(positions.Length, m_Positions.Length);
            Array.Copy(m_Positions, positions, n);
            return n;
        }
        public bool useWorldSpace { get => m_UseWorldSpace; set => m_UseWorldSpace = value; }
        public bool loop { get => m_Loop; set => m_Loop = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        // Read and written as a copy, as in Unity.
        public Gradient colorGradient { get => m_Gradient.Copy(); set => m_Gradient = value != null ? value.Copy() : new Gradient(); }
        public Color startColor
        {
            get => m_Gradient.Evaluate(0f);
            set { var g = new Gradient(); g.SetKeys(new[] { new GradientColorKey(value, 0f), new GradientColorKey(endColor, 1f) }, new[] { new GradientAlphaKey(value.a, 0f), new GradientAlphaKey(endColor.a, 1f) }); m_Gradient = g; }
        }
        public Color endColor
        {
            get => m_Gradient.Evaluate(1f);
            set { var g = new Gradient(); Color s = startColor; g.SetKeys(new[] { new GradientColorKey(s, 0f), new GradientColorKey(value, 1f) }, new[] { new GradientAlphaKey(s.a, 0f), new GradientAlphaKey(value.a, 1f) }); m_Gradient = g; }
        }
        public int numCornerVertices { get => m_CornerVertices; set => m_CornerVertices = value; }
        public int numCapVertices { get => m_CapVertices; set => m_CapVertices = value; }
        public LineAlignment alignment { get => m_Alignment; set => m_Alignment = value; }
        public LineTextureMode textureMode { get => m_TextureMode; set => m_TextureMode = value; }

        internal override Bounds? LocalBounds()
        {
            if (m_Positions.Length == 0) return null;
            var b = new Bounds(m_Positions[0], Vector3.zero);
            foreach (Vector3 p in m_Positions) b.Encapsulate(p);
            return b;
        }
        internal override Bounds WorldBounds()
        {
            Bounds? b = LocalBounds();
            if (b == null) return new Bounds(transform.position, Vector3.zero);
            return m_UseWorldSpace ? b.Value : ToWorld(b.Value, transform.localToWorldMatrix);
        }
    }

    public partial class TrailRenderer : Renderer
    {
        [SerializeField] float m_Time = 5f, m_MinVertexDistance = 0.1f, m_StartWidth = 1f, m_EndWidth = 1f, m_WidthMultiplier = 1f;
        [SerializeField] bool m_Emitting = true, m_Autodestruct;
        [SerializeField] Gradient m_Gradient = new Gradient();

        public float time { get => m_Time; set => m_Time = value; }
        public float minVertexDistance { get => m_MinVertexDistance; set => m_MinVertexDistance = value; }
        public float startWidth { get => m_StartWidth; set => m_StartWidth = value; }
        public float endWidth { get => m_EndWidth; set => m_EndWidth = value; }
        public float widthMultiplier { get => m_WidthMultiplier; set => m_WidthMultiplier = value; }
        public bool emitting { get => m_Emitting; set => m_Emitting = value; }
        public bool autodestruct { get => m_Autodestruct; set => m_Autodestruct = value; }
        public Gradient colorGradient { get => m_Gradient.Copy(); set => m_Gradient = value != null ? value.Copy() : new Gradient(); }
        public int positionCount => 0;
        public void Clear() { }
    }

    public partial class SpriteRenderer : Renderer
    {
        [SerializeField] Sprite m_Sprite;
        [SerializeField] Color m_Color = Color.white;
        [SerializeField] bool m_FlipX, m_FlipY;
        [SerializeField] Vector2 m_Size = Vector2.one;

        public Sprite sprite { get => m_Sprite; set => m_Sprite = value; }
        public Color color { get => m_Color; set => m_Color = value; }
        public bool flipX { get => m_FlipX; set => m_FlipX = value; }
        public bool flipY { get => m_FlipY; set => m_FlipY = value; }
        public Vector2 size { get => m_Size; set => m_Size = value; }
        internal override Bounds? LocalBounds() => m_Sprite ? m_Sprite.bounds : (Bounds?)null;
    }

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

    public enum MeshTopology { Triangles = 0, Quads = 2, Lines = 3, LineStrip = 4, Points = 5 }

    public partial class Mesh : Object
    {
        [SerializeField] Vector3[] m_Vertices = new Vector3[0];
        [SerializeField] Vector3[] m_Normals = new Vector3[0];
        [SerializeField] Vector4[] m_Tangents = new Vector4[0];
        [SerializeField] Vector2[] m_UV = new Vector2[0], m_UV2 = new Vector2[0], m_UV3 = new Vector2[0], m_UV4 = new Vector2[0];
        [SerializeField] Color[] m_Colors = new Color[0];
        [SerializeField] List<int[]> m_SubMeshes = new List<int[]> { new int[0] };
        [SerializeField] Bounds m_Bounds;

        public Mesh() { }

        internal void CopyFrom(Mesh other)
        {
            m_Vertices = (Vector3[])other.m_Vertices.Clone(); m_Normals = (Vector3[])other.m_Normals.Clone(); m_Tangents = (Vector4[])other.m_Tangents.Clone();
            m_UV = (Vector2[])other.m_UV.Clone(); m_UV2 = (Vector2[])other.m_UV2.Clone(); m_UV3 = (Vector2[])other.m_UV3.Clone(); m_UV4 = (Vector2[])other.m_UV4.Clone();
            m_Colors = (Color[])other.m_Colors.Clone();
            m_SubMeshes = other.m_SubMeshes.Select(s => (int[])s.Clone()).ToList();
            m_Bounds = other.m_Bounds;
        }

        public int vertexCount => m_Vertices.Length;
        public Vector3[] vertices { get => (Vector3[])m_Vertices.Clone(); set { m_Vertices = value != null ? (Vector3[])value.Clone() : new Vector3[0]; RecalculateBounds(); } }
        public Vector3[] normals { get => (Vector3[])m_Normals.Clone(); set => m_Normals = value != null ? (Vector3[])value.Clone() : new Vector3[0]; }
        public Vector4[] tangents { get => (Vector4[])m_Tangents.Clone(); set => m_Tangents = value != null ? (Vector4[])value.Clone() : new Vector4[0]; }
        public Vector2[] uv { get => (Vector2[])m_UV.Clone(); set => m_UV = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Vector2[] uv2 { get => (Vector2[])m_UV2.Clone(); set => m_UV2 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Vector2[] uv3 { get => (Vector2[])m_UV3.Clone(); set => m_UV3 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Vector2[] uv4 { get => (Vector2[])m_UV4.Clone(); set => m_UV4 = value != null ? (Vector2[])value.Clone() : new Vector2[0]; }
        public Color[] colors { get => (Color[])m_Colors.Clone(); set => m_Colors = value != null ? (Color[])value.Clone() : new Color[0]; }
        public Color32[] colors32 { get => Array.ConvertAll(m_Colors, c => (Color32)c); set => m_Colors = value != null ? Array.ConvertAll(value, c => (Color)c) : new Color[0]; }
        public int[] triangles
        {
            get => m_SubMeshes.SelectMany(s => s).ToArray();
            set { m_SubMeshes = new List<int[]> { value != null ? (int[])value.Clone() : new int[0] }; RecalculateBounds(); }
        }
        public int subMeshCount
        {
            get => m_SubMeshes.Count;
            set { while (m_SubMeshes.Count < value) m_SubMeshes.Add(new int[0]); if (value >= 0 && m_SubMeshes.Count > value) m_SubMeshes.RemoveRange(value, m_SubMeshes.Count - value); }
        }
        public Bounds bounds { get => m_Bounds; set => m_Bounds = value; }
        public bool isReadable => true;

        public int[] GetTriangles(int submesh) => (int[])m_SubMeshes[submesh].Clone();
        public int[] GetIndices(int submesh) => GetTriangles(submesh);
        public void SetTriangles(int[] triangles, int submesh) => SetTriangles(triangles, submesh, true);
        public void SetTriangles(int[] triangles, int submesh, bool calculateBounds)
        {
            subMeshCount = Math.Max(subMeshCount, submesh + 1);
            m_SubMeshes[submesh] = (int[])triangles.Clone();
            if (calculateBounds) RecalculateBounds();
        }
        public void SetTriangles(List<int> triangles, int submesh) => SetTriangles(triangles.ToArray(), submesh, true);
        public void SetIndices(int[] indices, MeshTopology topology, int submesh) => SetTriangles(indices, submesh, true);
        public void SetVertices(List<Vector3> inVertices) => vertices = inVertices.ToArray();
        public void SetVertices(Vector3[] inVertices) => vertices = inVertices;
        public void GetVertices(List<Vector3> list) { list.Clear(); list.AddRange(m_Vertices); }
        public void SetNormals(List<Vector3> inNormals) => normals = inNormals.ToArray();
        public void GetNormals(List<Vector3> list) { list.Clear(); list.AddRange(m_Normals); }
        public void SetUVs(int channel, List<Vector2> uvs) => SetUVs(channel, uvs.ToArray());
        public void SetUVs(int channel, Vector2[] uvs)
        {
            switch (channel) { case 0: uv = uvs; break; case 1: uv2 = uvs; break; case 2: uv3 = uvs; break; case 3: uv4 = uvs; break; }
        }
        public void GetUVs(int channel, List<Vector2> list)
        {
            list.Clear();
            list.AddRange(channel == 0 ? m_UV : channel == 1 ? m_UV2 : channel == 2 ? m_UV3 : channel == 3 ? m_UV4 : new Vector2[0]);
        }
        public void SetColors(List<Color> inColors) => colors = inColors.ToArray();
        public void SetColors(List<Color32> inColors) => colors32 = inColors.ToArray();

        public void Clear() => Clear(true);
        public void Clear(bool keepVertexLayout)
        {
            m_Vertices = new Vector3[0]; m_Normals = new Vector3[0]; m_Tangents = new Vector4[0];
            m_UV = new Vector2[0]; m_UV2 = new Vector2[0]; m_UV3 = new Vector2[0]; m_UV4 = new Vector2[0];
            m_Colors = new Color[0]; m_SubMeshes = new List<int[]> { new int[0] }; m_Bounds = default;
        }
        public void RecalculateBounds()
        {
            if (m_Vertices.Length == 0) { m_Bounds = default; return; }
            var b = new Bounds(m_Vertices[0], Vector3.zero);
            foreach (Vector3 v in m_Vertices) b.Encapsulate(v);
            m_Bounds = b;
        }
        public void RecalculateNormals() { }
        public void RecalculateTangents() { }
        public void MarkDynamic() { }
        public void UploadMeshData(bool markNoLongerReadable) { }
        public void Optimize() { }
    }

    public enum SpriteMeshType { FullRect, Tight }

    public partial class Sprite : Object
    {
        [SerializeField] Texture2D m_Texture;
        [SerializeField] Rect m_Rect;
        [SerializeField] Vector2 m_Pivot;
        [SerializeField] float m_PixelsPerUnit = 100f;
        [SerializeField] Vector4 m_Border;

        Sprite() { }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) => Create(texture, rect, pivot, 100f, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) => Create(texture, rect, pivot, pixelsPerUnit, 0, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude) => Create(texture, rect, pivot, pixelsPerUnit, extrude, SpriteMeshType.Tight, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType) => Create(texture, rect, pivot, pixelsPerUnit, extrude, meshType, Vector4.zero);
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit, uint extrude, SpriteMeshType meshType, Vector4 border)
            => new Sprite { m_Texture = texture, m_Rect = rect, m_Pivot = Vector2.Scale(pivot, rect.size), m_PixelsPerUnit = pixelsPerUnit, m_Border = border };

        public Texture2D texture => m_Texture;
        public Rect rect => m_Rect;
        public Rect textureRect => m_Rect;
        public Vector2 pivot => m_Pivot;
        public float pixelsPerUnit => m_PixelsPerUnit;
        public Vector4 border => m_Border;
        public bool packed => false;
        public Bounds bounds
        {
            get
            {
                float ppu = m_PixelsPerUnit != 0 ? m_PixelsPerUnit : 100f;
                Vector2 size = m_Rect.size / ppu, center = (m_Rect.size * 0.5f - m_Pivot) / ppu;
                return new Bounds(center, new Vector3(size.x, size.y, 0f));
            }
        }
    }

    public enum GradientMode { Blend, Fixed }

    [Serializable]
    public partial struct GradientColorKey
    {
        public Color color;
        public float time;
        public GradientColorKey(Color col, float time) { color = col; this.time = time; }
    }

    [Serializable]
    public partial struct GradientAlphaKey
    {
        public float alpha;
        public float time;
        public GradientAlphaKey(float alpha, float time) { this.alpha = alpha; this.time = time; }
    }

    [Serializable]
    public partial class Gradient
    {
        [SerializeField] GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        [SerializeField] GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; }
        public GradientColorKey[] colorKeys { get => (GradientColorKey[])m_ColorKeys.Clone(); set => m_ColorKeys = Sorted(value, k => k.time); }
        public GradientAlphaKey[] alphaKeys { get => (GradientAlphaKey[])m_AlphaKeys.Clone(); set => m_AlphaKeys = Sorted(value, k => k.time); }
        public void SetKeys(GradientColorKey[] colorKeys, GradientAlphaKey[] alphaKeys) { this.colorKeys = colorKeys; this.alphaKeys = alphaKeys; }

        static T[] Sorted<T>(T[] keys, Func<T, float> time) => keys == null ? new T[0] : keys.OrderBy(time).ToArray();
        internal Gradient Copy() => new Gradient { m_ColorKeys = (GradientColorKey[])m_ColorKeys.Clone(), m_AlphaKeys = (GradientAlphaKey[])m_AlphaKeys.Clone(), mode = mode };

        public Color Evaluate(float time)
        {
            Color c = Sample(m_ColorKeys, k => k.time, k => k.color, time, Color.white);
            c.a = Sample(m_AlphaKeys, k => k.time, k => new Color(0, 0, 0, k.alpha), time, Color.white).a;
            return c;
        }
        Color Sample<T>(T[] keys, Func<T, float> time, Func<T, Color> value, float t, Color fallback)
        {
            if (keys.Length == 0) return fallback;
            if (t <= time(keys[0])) return value(keys[0]);
            for (int i = 1; i < keys.Length; i++)
                if (t <= time(keys[i]))
                {
                    if (mode == GradientMode.Fixed) return value(keys[i]);
                    float span = time(keys[i]) - time(keys[i - 1]);
                    return Color.LerpUnclamped(value(keys[i - 1]), value(keys[i]), span > 0 ? (t - time(keys[i - 1])) / span : 1f);
                }
            return value(keys[keys.Length - 1]);
        }
    }
}
