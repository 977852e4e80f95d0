// Stand-in for UnityEngine.JsonUtility (Unity engine, not available here): Unity's serialization rules over Newtonsoft.Json's reader and writer.
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    // Serialized: public fields and [SerializeField] fields (not static, readonly or [NonSerialized]) of the object and of
    // [Serializable] classes and structs inside it, by declared type; Unity's structs by their fields; T[] and List<T> of those;
    // enums as integers; null strings as ""; null nested objects as objects with default fields; UnityEngine.Object
    // references as {"instanceID":N} (skipped when reading); nesting stops at depth 10 as in Unity.
    public static partial class JsonUtility
    {
        const int MaxDepth = 10;
        static readonly ConcurrentDictionary<Type, FieldInfo[]> fieldCache = new ConcurrentDictionary<Type, FieldInfo[]>();

        public static string ToJson(object obj) => ToJson(obj, false);
        public static string ToJson(object obj, bool prettyPrint)
        {
            if (obj == null) return "";
            if (obj is Object engine && !(engine is MonoBehaviour || engine is ScriptableObject))
                throw new ArgumentException("JsonUtility.ToJson does not support engine types.");
            Type type = obj.GetType();
            if (IsPrimitive(type) || IsCollection(type)) return "{}";
            var text = new StringWriter(CultureInfo.InvariantCulture);
            using (var w = new JsonTextWriter(text) { Formatting = prettyPrint ? Formatting.Indented : Formatting.None, Indentation = 4, IndentChar = ' ' })
                WriteObject(w, obj, type, 0);
            return text.ToString();
        }

        public static T FromJson<T>(string json) => string.IsNullOrEmpty(json) ? default : (T)FromJson(json, typeof(T));
        public static object FromJson(string json, Type type)
        {
            if (string.IsNullOrEmpty(json)) return null;
            if (type == null) throw new ArgumentNullException(nameof(type));
            if (type.IsAbstract || type.IsInterface || typeof(Object).IsAssignableFrom(type))
                throw new ArgumentException("Cannot deserialize JSON to new instances of type '" + type.Name + ".'");
            JObject root = Parse(json);
            object obj = Create(type);
            Populate(root, obj, type, 0);
            return obj;
        }


        static bool IsPrimitive(Type t) => t == typeof(string) || t.IsEnum || (t.IsPrimitive && t != typeof(IntPtr) && t != typeof(UIntPtr));
        static bool IsList(Type t) => t.IsGenericType && t.GetGenericTypeDefinition() == typeof(List<>);
        static bool IsCollection(Type t) => t.IsArray || IsList(t);
        static Type ElementType(Type t) => t.IsArray ? t.GetElementType() : t.GetGenericArguments()[0];
        static bool IsReference(Type t) => typeof(Object).IsAssignableFrom(t);
        static bool IsEngineStruct(Type t) => t.IsValueType && !t.IsPrimitive && !t.IsEnum && t.Namespace == "UnityEngine" && t.Assembly == typeof(JsonUtility).Assembly;
        static bool IsSerializableObject(Type t) =>
            IsEngineStruct(t) || t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !t.IsInterface && !t.IsArray && !t.IsGenericTypeDefinition
            && !t.IsPrimitive && !t.IsEnum && t != typeof(string) && t.Assembly != typeof(object).Assembly
            && !typeof(Delegate).IsAssignableFrom(t) && !IsReference(t);
        static bool IsElement(Type t) => IsPrimitive(t) || IsReference(t) || IsSerializableObject(t);
        static bool IsField(Type t) => IsElement(t) || (IsCollection(t) && (!t.IsArray || t.GetArrayRank() == 1) && IsElement(ElementType(t)));
        static bool IsNested(Type t) => !IsEngineStruct(t) && (IsSerializableObject(t) || IsCollection(t) && IsSerializableObject(ElementType(t)));

        // The serialized fields from the base class down; the engine's own base classes add none.
        static FieldInfo[] Fields(Type type) => fieldCache.GetOrAdd(type, t =>
        {
            bool engineStruct = IsEngineStruct(t);
            var chain = new List<Type>();
            for (Type c = t; c != null && c != typeof(object) && c != typeof(ValueType); c = c.BaseType)
            {
                if (IsReference(c) && c.Assembly == typeof(JsonUtility).Assembly) break;
                chain.Insert(0, c);
            }
            var list = new List<FieldInfo>();
            foreach (Type c in chain)
                foreach (FieldInfo f in c.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).OrderBy(f => f.MetadataToken))
                {
                    if (f.IsInitOnly || f.IsDefined(typeof(NonSerializedAttribute), false) || !IsField(f.FieldType)) continue;
                    if (!engineStruct && !f.IsPublic && f.GetCustomAttribute<SerializeField>() == null) continue;
                    if (list.Exists(o => o.Name == f.Name)) continue;
                    list.Add(f);
                }
            return list.ToArray();
        });

        static object Create(Type type)
        {
            if (type == typeof(string)) return "";
            if (type.IsValueType) return Activator.CreateInstance(type);
            try { return Activator.CreateInstance(type, true); }
            catch (MissingMethodException) { return RuntimeHelpers.GetUninitializedObject(type); }
        }

        static void WriteObject(JsonWriter w, object obj, Type type, int depth)
        {
            w.WriteStartObject();
            foreach (FieldInfo f in Fields(type))
            {
                if (depth >= MaxDepth && IsNested(f.FieldType)) continue;
                w.WritePropertyName(f.Name);
                WriteValue(w, f.GetValue(obj), f.FieldType, depth);
            }
            w.WriteEndObject();
        }

        static void WriteValue(JsonWriter w, object value, Type type, int depth)
        {
            if (type == typeof(string)) w.WriteValue((string)value ?? "");
            else if (type.IsEnum)
            {
                if (Enum.GetUnderlyingType(type) == typeof(ulong)) w.WriteValue(Convert.ToUInt64(value));
                else w.WriteValue(Convert.ToInt64(value));
            }
            else if (type == typeof(bool)) w.WriteValue((bool)value);
            else if (type == typeof(float)) w.WriteValue((float)value);
            else if (type == typeof(double)) w.WriteValue((double)value);
            else if (type == typeof(ulong)) w.WriteValue((ulong)value);
            else if (type == typeof(char)) w.WriteValue((int)(char)value);
            else if (type.IsPrimitive) w.WriteValue(Convert.ToInt64(value));
            else if (IsReference(type))
            {
                w.WriteStartObject();
                w.WritePropertyName("instanceID");
                w.WriteValue(value is Object o && o ? o.GetInstanceID() : 0);
                w.WriteEndObject();
            }
            else if (IsCollection(type))
            {
                Type element = ElementType(type);
                w.WriteStartArray();
                if (value != null)
                    foreach (object item in (IEnumerable)value) WriteValue(w, item, element, depth);
                w.WriteEndArray();
            }
            else WriteObject(w, value ?? Create(type), type, depth + 1);
        }

        static JObject Parse(string json)
        {
            JToken token;
            try
            {
                using (var reader = new JsonTextReader(new StringReader(json)) { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Double })
                {
                    token = JToken.Load(reader);
                    while (reader.Read())
                        if (reader.TokenType != JsonToken.Comment) throw new JsonReaderException("The document root must not be followed by other values.");
                }
            }
            catch (JsonException ex) { throw new ArgumentException("JSON parse error: " + ex.Message); }
            if (!(token is JObject root)) throw new ArgumentException("JSON must represent an object type.");
            return root;
        }

        // Fields missing from the JSON keep their value; a value of the wrong kind leaves the field as it is.
        static void Populate(JObject json, object obj, Type type, int depth)
        {
            foreach (FieldInfo f in Fields(type))
            {
                if (IsReference(f.FieldType) || depth >= MaxDepth && IsNested(f.FieldType)) continue;
                if (!json.TryGetValue(f.Name, out JToken token)) continue;
                if (TryRead(token, f.FieldType, f.GetValue(obj), depth, out object value)) f.SetValue(obj, value);
            }
        }

        static bool TryRead(JToken token, Type type, object current, int depth, out object value)
        {
            value = current;
            try
            {
                if (type == typeof(string))
                {
                    if (token.Type == JTokenType.Null || token is JContainer) return false;
                    value = token.Type == JTokenType.String ? (string)token : token.ToString(Formatting.None);
                    return true;
                }
                if (IsPrimitive(type))
                {
                    if (!(token is JValue v) || v.Value == null) return false;
                    if (type.IsEnum)
                    {
                        value = v.Type == JTokenType.String ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, Convert.ToInt64(v.Value, CultureInfo.InvariantCulture));
                        return true;
                    }
                    if (type == typeof(bool) && v.Type != JTokenType.String) { value = Convert.ToDouble(v.Value, CultureInfo.InvariantCulture) != 0; return true; }
                    if (type == typeof(char) && v.Type != JTokenType.String) { value = (char)Convert.ToInt32(v.Value, CultureInfo.InvariantCulture); return true; }
                    if ((type == typeof(float) || type == typeof(double)) || v.Type != JTokenType.Float)
                        value = Convert.ChangeType(v.Value, type, CultureInfo.InvariantCulture);
                    else
                        value = Convert.ChangeType(Math.Truncate(Convert.ToDouble(v.Value, CultureInfo.InvariantCulture)), type, CultureInfo.InvariantCulture);
                    return true;
                }
                if (IsReference(type)) return false;
                if (IsCollection(type))
                {
                    if (!(token is JArray array)) return false;
                    Type element = ElementType(type);
                    IList items = type.IsArray ? Array.CreateInstance(element, array.Count) : (IList)Activator.CreateInstance(type);
                    for (int i = 0; i < array.Count; i++)
                    {
                        object item = IsReference(element) ? null : Create(element);
                        if (item != null) TryRead(array[i], element, item, depth, out item);
                        if (type.IsArray) items[i] = item; else items.Add(item);
                    }
                    value = items;
                    return true;
                }
                if (!(token is JObject obj)) return false;
                object target = current ?? Create(type);
                Populate(obj, target, type, depth + 1);
                value = target;
                return true;
            }
            catch (Exception ex) when (ex is FormatException || ex is InvalidCastException || ex is OverflowException || ex is ArgumentException)
            {
                value = current;
                return false;
            }
        }
    }
}
