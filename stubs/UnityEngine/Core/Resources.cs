// Stand-in for UnityEngine.Resources (Unity engine, not available here): what the driver registered, else a blank placeholder for art.
using System;

namespace UnityEngine
{
    public static class Resources
    {
        public static T Load<T>(string path) where T : Object => Load(path, typeof(T)) as T;
        public static Object Load(string path) => Load(path, typeof(Object));
        public static Object Load(string path, Type type)
        {
            if (StandIn.Engine.prefabs.TryGetValue(path, out Object found))
                return found is GameObject go && !typeof(GameObject).IsAssignableFrom(type) && type != typeof(Object) ? go.GetComponent(type) : found;
            return StandIn.Placeholders.Blank(type, path);
        }
        public static T[] LoadAll<T>(string path) where T : Object => new T[0];
    }
}

namespace StandIn
{
    // Blank art: a texture, material, shader, clip, controller, curve or font asked for by path comes back empty.
    public static class Placeholders
    {
        public static UnityEngine.Object Blank(Type type, string path)
        {
            if (type == typeof(UnityEngine.Texture)) type = typeof(UnityEngine.Texture2D);
            if (type == typeof(UnityEngine.Object) || type == typeof(UnityEngine.GameObject) || typeof(UnityEngine.Component).IsAssignableFrom(type) || type.IsAbstract) return null;
            UnityEngine.Object obj = typeof(UnityEngine.ScriptableObject).IsAssignableFrom(type)
                ? UnityEngine.ScriptableObject.CreateInstance(type)
                : (UnityEngine.Object)Activator.CreateInstance(type, true);
            obj.name = System.IO.Path.GetFileName(path);
            // As Unity's serializer leaves no serialized curve null, a blank data asset holds empty curves.
            foreach (var f in type.GetFields(System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                if (f.FieldType == typeof(UnityEngine.AnimationCurve) && f.GetValue(obj) == null && (f.IsPublic || f.IsDefined(typeof(UnityEngine.SerializeField), false)))
                    f.SetValue(obj, new UnityEngine.AnimationCurve());
            return obj;
        }
    }
}
