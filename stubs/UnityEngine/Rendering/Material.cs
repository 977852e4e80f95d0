// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (Unity engine, not available here): shaders are blank and named; materials and blocks keep the properties and keywords set on them.
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public partial class Shader : Object
    {
        static readonly Dictionary<string, int> ids = new Dictionary<string, int>();
        static readonly List<string> idNames = new List<string>();
        static readonly Dictionary<string, Shader> found = new Dictionary<string, Shader>();
        static readonly Dictionary<string, object> globals = new Dictionary<string, object>();
        static readonly HashSet<string> globalKeywords = new HashSet<string>();

        static Shader()
        {
            StandIn.Engine.Resetting += () => { found.Clear(); globals.Clear(); globalKeywords.Clear(); };
        }

        Shader() { }

        [SerializeField] int m_MaximumLOD = -1;
        public int maximumLOD { get => m_MaximumLOD; set => m_MaximumLOD = value; }
        public static int globalMaximumLOD { get; set; } = -1;
        public bool isSupported => true;
        public int renderQueue => 2000;

        // A blank shader with the asked name; the same object for the same name.
        public static Shader Find(string name)
        {
            if (name == null) return null;
            if (!found.TryGetValue(name, out Shader s) || !s) found[name] = s = new Shader { name = name };
            return s;
        }

        // The same id for the same name, for the whole run.
        public static int PropertyToID(string name)
        {
            lock (ids)
            {
                if (!ids.TryGetValue(name, out int id)) { id = idNames.Count; ids[name] = id; idNames.Add(name); }
                return id;
            }
        }
        internal static string NameOf(int id) { lock (ids) return id >= 0 && id < idNames.Count ? idNames[id] : "#" + id; }

        static T GetGlobal<T>(string name) => globals.TryGetValue(name, out object v) && v is T t ? t : default;
        public static void SetGlobalFloat(string name, float value) => globals[name] = value;
        public static void SetGlobalFloat(int nameID, float value) => SetGlobalFloat(NameOf(nameID), value);
        public static void SetGlobalInt(string name, int value) => globals[name] = (float)value;
        public static void SetGlobalInt(int nameID, int value) => SetGlobalInt(NameOf(nameID), value);
        public static void SetGlobalColor(string name, Color value) => globals[name] = (Vector4)value;
        public static void SetGlobalColor(int nameID, Color value) => SetGlobalColor(NameOf(nameID), value);
        public static void SetGlobalVector(string name, Vector4 value) => globals[name] = value;
        public static void SetGlobalVector(int nameID, Vector4 value) => SetGlobalVector(NameOf(nameID), value);
        public static void SetGlobalMatrix(string name, Matrix4x4 value) => globals[name] = value;
        public static void SetGlobalMatrix(int nameID, Matrix4x4 value) => SetGlobalMatrix(NameOf(nameID), value);
        public static void SetGlobalTexture(string name, Texture value) => globals[name] = value;
        public static void SetGlobalTexture(int nameID, Texture value) => SetGlobalTexture(NameOf(nameID), value);
        public static float GetGlobalFloat(string name) => GetGlobal<float>(name);
        public static float GetGlobalFloat(int nameID) => GetGlobalFloat(NameOf(nameID));
        public static int GetGlobalInt(string name) => (int)GetGlobal<float>(name);
        public static int GetGlobalInt(int nameID) => GetGlobalInt(NameOf(nameID));
        public static Color GetGlobalColor(string name) => GetGlobal<Vector4>(name);
        public static Color GetGlobalColor(int nameID) => GetGlobalColor(NameOf(nameID));
        public static Vector4 GetGlobalVector(string name) => GetGlobal<Vector4>(name);
        public static Vector4 GetGlobalVector(int nameID) => GetGlobalVector(NameOf(nameID));
        public static Matrix4x4 GetGlobalMatrix(string name) => GetGlobal<Matrix4x4>(name);
        public static Texture GetGlobalTexture(string name) => GetGlobal<Texture>(name);
        public static Texture GetGlobalTexture(int nameID) => GetGlobalTexture(NameOf(nameID));
        public static void EnableKeyword(string keyword) => globalKeywords.Add(keyword);
        public static void DisableKeyword(string keyword) => globalKeywords.Remove(keyword);
        public static bool IsKeywordEnabled(string keyword) => globalKeywords.Contains(keyword);
        public static void WarmupAllShaders() { }
    }

    public partial class Material : Object
    {
        // Kept in serialized lists so that Instantiate (a field copy) copies them too.
        [SerializeField] Shader m_Shader;
        [SerializeField] List<string> m_PropertyNames = new List<string>();
        [SerializeField] List<object> m_PropertyValues = new List<object>();
        [SerializeField] List<string> m_Keywords = new List<string>();
        [SerializeField] List<string> m_TagNames = new List<string>();
        [SerializeField] List<string> m_TagValues = new List<string>();
        [SerializeField] int m_RenderQueue = -1;
        [SerializeField] bool m_EnableInstancing, m_DoubleSidedGI;
        [SerializeField] MaterialGlobalIlluminationFlags m_GIFlags = MaterialGlobalIlluminationFlags.EmissiveIsBlack;

        // Blank placeholder (Resources.Load of art): a material of a blank "Standard" shader.
        Material() : this(Shader.Find("Standard")) { }
        public Material(Shader shader) { m_Shader = shader; }
        public Material(Material source)
        {
            m_Shader = source.m_Shader;
            name = source.name;
            CopyPropertiesFromMaterial(source);
        }

        public Shader shader { get => m_Shader; set => m_Shader = value; }
        public int renderQueue { get => m_RenderQueue >= 0 ? m_RenderQueue : (m_Shader ? m_Shader.renderQueue : 2000); set => m_RenderQueue = value; }
        public bool enableInstancing { get => m_EnableInstancing; set => m_EnableInstancing = value; }
        public bool doubleSidedGI { get => m_DoubleSidedGI; set => m_DoubleSidedGI = value; }
        public MaterialGlobalIlluminationFlags globalIlluminationFlags { get => m_GIFlags; set => m_GIFlags = value; }
        public int passCount => 1;

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }
        public Vector2 mainTextureOffset { get => GetTextureOffset("_MainTex"); set => SetTextureOffset("_MainTex", value); }
        public Vector2 mainTextureScale { get => GetTextureScale("_MainTex"); set => SetTextureScale("_MainTex", value); }

        void Set(string name, object value)
        {
            int i = m_PropertyNames.IndexOf(name);
            if (i >= 0) m_PropertyValues[i] = value;
            else { m_PropertyNames.Add(name); m_PropertyValues.Add(value); }
        }
        T Get<T>(string name, T fallback = default)
        {
            int i = m_PropertyNames.IndexOf(name);
            return i >= 0 && m_PropertyValues[i] is T t ? t : fallback;
        }

        public bool HasProperty(string name) => m_PropertyNames.Contains(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));

        public void SetFloat(string name, float value) => Set(name, value);
        public void SetFloat(int nameID, float value) => Set(Shader.NameOf(nameID), value);
        public float GetFloat(string name) => Get<float>(name);
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public void SetInt(string name, int value) => Set(name, (float)value);
        public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);
        public int GetInt(string name) => (int)Get<float>(name);
        public int GetInt(int nameID) => GetInt(Shader.NameOf(nameID));
        public void SetColor(string name, Color value) => Set(name, (Vector4)value);
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);
        public Color GetColor(string name) => Get<Vector4>(name);
        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
        public void SetVector(string name, Vector4 value) => Set(name, value);
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOf(nameID), value);
        public Vector4 GetVector(string name) => name.EndsWith("_ST") ? Get(name, new Vector4(1, 1, 0, 0)) : Get<Vector4>(name);
        public Vector4 GetVector(int nameID) => GetVector(Shader.NameOf(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => Set(name, value);
        public void SetMatrix(int nameID, Matrix4x4 value) => SetMatrix(Shader.NameOf(nameID), value);
        public Matrix4x4 GetMatrix(string name) => Get<Matrix4x4>(name);
        public void SetTexture(string name, Texture value) => Set(name, value);
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);
        public Texture GetTexture(string name) { Texture t = Get<Texture>(name); return t ? t : null; }
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
        public void SetFloatArray(string name, float[] values) => Set(name, (float[])values.Clone());
        public void SetFloatArray(string name, List<float> values) => Set(name, values.ToArray());
        public float[] GetFloatArray(string name) => Get<float[]>(name);
        public void SetVectorArray(string name, Vector4[] values) => Set(name, (Vector4[])values.Clone());
        public void SetVectorArray(string name, List<Vector4> values) => Set(name, values.ToArray());
        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(name);

        // Texture scale and offset live in the "<name>_ST" vector (scale xy, offset zw), as in Unity.
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = GetVector(name + "_ST"); SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }
        public void SetTextureOffset(int nameID, Vector2 value) => SetTextureOffset(Shader.NameOf(nameID), value);
        public Vector2 GetTextureOffset(string name) { Vector4 st = GetVector(name + "_ST"); return new Vector2(st.z, st.w); }
        public void SetTextureScale(string name, Vector2 value) { Vector4 st = GetVector(name + "_ST"); SetVector(name + "_ST", new Vector4(value.x, value.y, st.z, st.w)); }
        public void SetTextureScale(int nameID, Vector2 value) => SetTextureScale(Shader.NameOf(nameID), value);
        public Vector2 GetTextureScale(string name) { Vector4 st = GetVector(name + "_ST"); return new Vector2(st.x, st.y); }
        public string[] GetTexturePropertyNames() => m_PropertyNames.Where((n, i) => m_PropertyValues[i] is Texture).ToArray();

        public string[] shaderKeywords { get => m_Keywords.ToArray(); set => m_Keywords = new List<string>(value ?? new string[0]); }
        public void EnableKeyword(string keyword) { if (!m_Keywords.Contains(keyword)) m_Keywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_Keywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_Keywords.Contains(keyword);

        public void SetOverrideTag(string tag, string val)
        {
            int i = m_TagNames.IndexOf(tag);
            if (i >= 0) m_TagValues[i] = val; else { m_TagNames.Add(tag); m_TagValues.Add(val); }
        }
        public string GetTag(string tag, bool searchFallbacks) => GetTag(tag, searchFallbacks, "");
        public string GetTag(string tag, bool searchFallbacks, string defaultValue)
        {
            int i = m_TagNames.IndexOf(tag);
            return i >= 0 ? m_TagValues[i] : defaultValue;
        }
        public void SetShaderPassEnabled(string passName, bool enabled) { }
        public int FindPass(string passName) => -1;

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_PropertyNames = new List<string>(mat.m_PropertyNames);
            m_PropertyValues = mat.m_PropertyValues.Select(v => v is Array a ? a.Clone() : v).ToList();
            m_Keywords = new List<string>(mat.m_Keywords);
            m_TagNames = new List<string>(mat.m_TagNames);
            m_TagValues = new List<string>(mat.m_TagValues);
            m_RenderQueue = mat.m_RenderQueue;
            m_EnableInstancing = mat.m_EnableInstancing;
            m_DoubleSidedGI = mat.m_DoubleSidedGI;
            m_GIFlags = mat.m_GIFlags;
        }
        public void Lerp(Material start, Material end, float t) { }
    }

    [Flags]
    public enum MaterialGlobalIlluminationFlags { None = 0, RealtimeEmissive = 1, BakedEmissive = 2, EmissiveIsBlack = 4, AnyEmissive = 3 }

    public sealed partial class MaterialPropertyBlock
    {
        readonly Dictionary<string, object> values = new Dictionary<string, object>();

        public bool isEmpty => values.Count == 0;
        public void Clear() => values.Clear();
        internal void CopyFrom(MaterialPropertyBlock other)
        {
            values.Clear();
            if (other != null) foreach (var pair in other.values) values[pair.Key] = pair.Value;
        }

        T Get<T>(string name) => values.TryGetValue(name, out object v) && v is T t ? t : default;
        public bool HasProperty(string name) => values.ContainsKey(name);
        public bool HasProperty(int nameID) => HasProperty(Shader.NameOf(nameID));

        public void SetFloat(string name, float value) => values[name] = value;
        public void SetFloat(int nameID, float value) => SetFloat(Shader.NameOf(nameID), value);
        public float GetFloat(string name) => Get<float>(name);
        public float GetFloat(int nameID) => GetFloat(Shader.NameOf(nameID));
        public void SetInt(string name, int value) => values[name] = (float)value;
        public void SetInt(int nameID, int value) => SetInt(Shader.NameOf(nameID), value);
        public int GetInt(string name) => (int)Get<float>(name);
        public void SetColor(string name, Color value) => values[name] = (Vector4)value;
        public void SetColor(int nameID, Color value) => SetColor(Shader.NameOf(nameID), value);
        public Color GetColor(string name) => Get<Vector4>(name);
        public Color GetColor(int nameID) => GetColor(Shader.NameOf(nameID));
        public void SetVector(string name, Vector4 value) => values[name] = value;
        public void SetVector(int nameID, Vector4 value) => SetVector(Shader.NameOf(nameID), value);
        public Vector4 GetVector(string name) => Get<Vector4>(name);
        public Vector4 GetVector(int nameID) => GetVector(Shader.NameOf(nameID));
        public void SetMatrix(string name, Matrix4x4 value) => values[name] = value;
        public Matrix4x4 GetMatrix(string name) => Get<Matrix4x4>(name);
        public void SetTexture(string name, Texture value) => values[name] = value;
        public void SetTexture(int nameID, Texture value) => SetTexture(Shader.NameOf(nameID), value);
        public Texture GetTexture(string name) { Texture t = Get<Texture>(name); return t ? t : null; }
        public Texture GetTexture(int nameID) => GetTexture(Shader.NameOf(nameID));
        public void SetFloatArray(string name, float[] values) => this.values[name] = (float[])values.Clone();
        public float[] GetFloatArray(string name) => Get<float[]>(name);
        public void SetVectorArray(string name, Vector4[] values) => this.values[name] = (Vector4[])values.Clone();
        public Vector4[] GetVectorArray(string name) => Get<Vector4[]>(name);
    }
}
