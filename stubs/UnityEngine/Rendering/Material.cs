// Stand-in for UnityEngine.Shader, Material and MaterialPropertyBlock (Unity engine, not available here): shaders are blank and named; materials keep the properties and keywords set on them, property blocks the values set in them.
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

        static Shader()
        {
            StandIn.Engine.Resetting += () => found.Clear();
        }

        Shader() { }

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

        public static void SetGlobalFloat(string name, float value) { }
    }

    public partial class Material : Object
    {
        // Kept in serialized lists so that Instantiate (a field copy) copies them too.
        [SerializeField] Shader m_Shader;
        [SerializeField] List<string> m_PropertyNames = new List<string>();
        [SerializeField] List<object> m_PropertyValues = new List<object>();
        [SerializeField] int m_RenderQueue = -1;
        [SerializeField] bool m_EnableInstancing;
        [SerializeField] List<string> m_ShaderKeywords = new List<string>();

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

        public Color color { get => GetColor("_Color"); set => SetColor("_Color", value); }
        public Texture mainTexture { get => GetTexture("_MainTex"); set => SetTexture("_MainTex", value); }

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

        public void SetFloat(string name, float value) => Set(name, value);
        public float GetFloat(string name) => Get<float>(name);
        public void SetInt(string name, int value) => Set(name, (float)value);
        public void SetColor(string name, Color value) => Set(name, (Vector4)value);
        public Color GetColor(string name) => Get<Vector4>(name);
        public void SetVector(string name, Vector4 value) => Set(name, value);
        public Vector4 GetVector(string name) => name.EndsWith("_ST") ? Get(name, new Vector4(1, 1, 0, 0)) : Get<Vector4>(name);
        public void SetTexture(string name, Texture value) => Set(name, value);
        public Texture GetTexture(string name) { Texture t = Get<Texture>(name); return t ? t : null; }

        // Texture scale and offset live in the "<name>_ST" vector (scale xy, offset zw), as in Unity.
        public void SetTextureOffset(string name, Vector2 value) { Vector4 st = GetVector(name + "_ST"); SetVector(name + "_ST", new Vector4(st.x, st.y, value.x, value.y)); }

        public void EnableKeyword(string keyword) { if (!m_ShaderKeywords.Contains(keyword)) m_ShaderKeywords.Add(keyword); }
        public void DisableKeyword(string keyword) => m_ShaderKeywords.Remove(keyword);
        public bool IsKeywordEnabled(string keyword) => m_ShaderKeywords.Contains(keyword);
        public void SetOverrideTag(string tag, string val) { }

        public void CopyPropertiesFromMaterial(Material mat)
        {
            m_PropertyNames = new List<string>(mat.m_PropertyNames);
            m_PropertyValues = mat.m_PropertyValues.Select(v => v is Array a ? a.Clone() : v).ToList();
            m_RenderQueue = mat.m_RenderQueue;
            m_EnableInstancing = mat.m_EnableInstancing;
            m_ShaderKeywords = new List<string>(mat.m_ShaderKeywords);
        }
    }

    // Per-renderer values, by name; colours are kept as vectors, as a material keeps them.
    public sealed partial class MaterialPropertyBlock
    {
        internal Dictionary<string, object> values = new Dictionary<string, object>();

        public void SetFloat(string name, float value) => values[name] = value;
        public float GetFloat(string name) => values.TryGetValue(name, out object v) && v is float f ? f : 0f;
        public void SetColor(string name, Color value) => values[name] = (Vector4)value;
        public Color GetColor(string name) => values.TryGetValue(name, out object v) && v is Vector4 c ? c : default(Color);
        public void SetVector(string name, Vector4 value) => values[name] = value;
    }
}
