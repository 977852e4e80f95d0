// The stand-in engine's Instantiate (not a Unity name): a deep copy of a hierarchy and its components,
// with references inside it pointed at the copies, as Unity's serialization does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using UnityEngine;

namespace StandIn
{
    public static class Cloner
    {
        const BindingFlags Fields = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

        public static UnityEngine.Object Instantiate(UnityEngine.Object original, Transform parent, bool worldPositionStays, Vector3? position, Quaternion? rotation)
        {
            if (!original) throw new ArgumentException("The Object you want to instantiate is null.");
            GameObject source = original as GameObject ?? (original as Component)?.gameObject;
            if (source == null)
            {
                var copy = (UnityEngine.Object)Activator.CreateInstance(original.GetType(), true);
                CopyFields(original, copy, new Dictionary<object, object>());
                copy.name = original.name + "(Clone)";
                return copy;
            }
            var map = new Dictionary<object, object>(ReferenceEqualityComparer.Instance);
            GameObject clone = Engine.BuildAsset(() => CopyHierarchy(source, map));
            foreach (var pair in map.ToArray())
                if (pair.Key is Component c) CopyFields(c, (Component)pair.Value, map);
            clone.name = source.name + "(Clone)";
            MakeLive(clone);
            if (parent != null) clone.transform.SetParentQuiet(parent);
            if (position.HasValue) { clone.transform.position = position.Value; clone.transform.rotation = rotation.Value; }
            else if (parent != null && worldPositionStays) { clone.transform.position = source.transform.position; clone.transform.rotation = source.transform.rotation; }
            Engine.Adopt(clone);
            return original is GameObject ? (UnityEngine.Object)clone : (UnityEngine.Object)map[original];
        }

        static GameObject CopyHierarchy(GameObject source, Dictionary<object, object> map)
        {
            var go = new GameObject(source.name);
            map[source] = go;
            go.layer = source.layer; go.tag = source.tag; go.activeSelfFlag = source.activeSelfFlag;
            Transform st = source.transform, t = go.transform;
            if (st.GetType() != t.GetType()) t = (Transform)go.AddComponentInternal(st.GetType(), false);
            map[st] = t;
            t.localPosition = st.localPosition; t.localRotation = st.localRotation; t.localScale = st.localScale;
            foreach (Component c in source.components.Skip(1))
            {
                var copy = (Component)Activator.CreateInstance(c.GetType(), true);
                copy.gameObjectRef = go;
                go.components.Add(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.children) CopyHierarchy(child.gameObject, map).transform.SetParentQuiet(t);
            return go;
        }

        static void MakeLive(GameObject go)
        {
            go.isAsset = false;
            go.sceneOf = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
            Engine.Register(go);
            foreach (Transform child in go.transform.children) MakeLive(child.gameObject);
        }

        static bool Serialized(FieldInfo f)
            => !f.IsNotSerialized && !f.IsInitOnly && (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.Name.Contains("<");

        // Copies the fields that Unity serializes; the engine's own bookkeeping (enabled state) too.
        static void CopyFields(object from, object to, Dictionary<object, object> map)
        {
            for (Type type = from.GetType(); type != null && type != typeof(UnityEngine.Object); type = type.BaseType)
                foreach (FieldInfo f in type.GetFields(Fields))
                    if (Serialized(f)) f.SetValue(to, CopyValue(f.GetValue(from), map));
            if (from is Behaviour b) ((Behaviour)to).enabled = b.enabled;
        }

        static object CopyValue(object value, Dictionary<object, object> map)
        {
            switch (value)
            {
                // A null field stays null in the copy; Unity's serializer does not keep null in a
                // field of a serializable class of the game's own and gives the copy a new
                // instance there.
                case null: return null;
                case UnityEngine.Object o: return map.TryGetValue(o, out object mapped) ? mapped : o;
                case string _: return value;
                case Array a:
                    var arr = Array.CreateInstance(a.GetType().GetElementType(), a.Length);
                    for (int i = 0; i < a.Length; i++) arr.SetValue(CopyValue(a.GetValue(i), map), i);
                    return arr;
                case IList list when value.GetType().IsGenericType && value.GetType().GetGenericTypeDefinition() == typeof(List<>):
                    var copy = (IList)Activator.CreateInstance(value.GetType());
                    foreach (object item in list) copy.Add(CopyValue(item, map));
                    return copy;
            }
            Type t = value.GetType();
            // A class value without [Serializable], or a delegate, comes back as the same object,
            // so the original and the copy share it; Unity serializes neither and leaves such a
            // field in the copy as the new object's own initializers set it.
            if (t.IsPrimitive || t.IsEnum || !t.IsDefined(typeof(SerializableAttribute), false) || typeof(Delegate).IsAssignableFrom(t)) return value;
            object clone = t.IsValueType ? value : Activator.CreateInstance(t, true);
            CopyFields(value, clone, map);
            return clone;
        }
    }
}
