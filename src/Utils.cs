using System;
using System.Collections.Generic;
using System.Reflection;
using UnityEngine;
using UnityEngine.SceneManagement;

public static class Utils
{
    // Properties that would instance assets or that name the object rather than the component.
    static readonly HashSet<string> skippedProperties = new HashSet<string>
    {
        "name", "tag", "hideFlags", "material", "materials", "mesh"
    };

    // The angular velocity (radians per second) that turns `from` into `to` in one physics step.
    // The rotation takes the short way, so each component stays within ±π / fixedDeltaTime.
    public static Vector3 RotationDelta(Quaternion from, Quaternion to)
    {
        Quaternion delta = to * Quaternion.Inverse(from);
        if (delta.w < 0f)
        {
            delta = new Quaternion(-delta.x, -delta.y, -delta.z, -delta.w);
        }

        Vector3 axis = new Vector3(delta.x, delta.y, delta.z);
        float sinHalf = axis.magnitude;
        if (sinHalf < 1e-7f)
        {
            return Vector3.zero;
        }

        float angle = 2f * Mathf.Atan2(sinHalf, delta.w);
        return axis / sinHalf * (angle / Time.fixedDeltaTime);
    }

    // The world bounds of the solid colliders that move with the rigidbody.
    public static Bounds GetColliderBounds(Rigidbody rigidbody)
    {
        Bounds bounds = new Bounds(rigidbody.worldCenterOfMass, Vector3.zero);
        bool found = false;
        foreach (Collider collider in rigidbody.GetComponentsInChildren<Collider>())
        {
            if (!collider.enabled || collider.isTrigger || collider.attachedRigidbody != rigidbody)
            {
                continue;
            }
            if (found)
            {
                bounds.Encapsulate(collider.bounds);
            }
            else
            {
                bounds = collider.bounds;
                found = true;
            }
        }
        return bounds;
    }

    // The world bounds of the enabled renderers of the object and its children.
    public static Bounds GetRendererBounds(GameObject gameObject)
    {
        Bounds bounds = new Bounds(gameObject.transform.position, Vector3.zero);
        bool found = false;
        foreach (Renderer renderer in gameObject.GetComponentsInChildren<Renderer>())
        {
            if (!renderer.enabled)
            {
                continue;
            }
            if (found)
            {
                bounds.Encapsulate(renderer.bounds);
            }
            else
            {
                bounds = renderer.bounds;
                found = true;
            }
        }
        return bounds;
    }

    // Copies every T of the source hierarchy onto the same place under destination: children are
    // matched by name (made when missing, with the source's local pose) and the components get
    // the source's settings. Calls for several types share the children.
    public static void CloneComponentHierarchy<T>(Transform source, Transform destination) where T : Component
    {
        foreach (T component in source.GetComponentsInChildren<T>())
        {
            Transform target = FindOrCreate(source, component.transform, destination);
            Component copy = target.gameObject.AddComponent(component.GetType());
            CopyProperties(component, copy);
        }
    }

    static Transform FindOrCreate(Transform sourceRoot, Transform source, Transform destinationRoot)
    {
        if (source == sourceRoot)
        {
            return destinationRoot;
        }

        Transform parent = FindOrCreate(sourceRoot, source.parent, destinationRoot);
        Transform child = parent.Find(source.name);
        if (child == null)
        {
            child = new GameObject(source.name).transform;
            child.SetParent(parent, false);
            child.localPosition = source.localPosition;
            child.localRotation = source.localRotation;
            child.localScale = source.localScale;
            child.gameObject.layer = source.gameObject.layer;
        }
        return child;
    }

    static void CopyProperties(Component source, Component destination)
    {
        for (Type type = source.GetType(); type != null && type != typeof(Component); type = type.BaseType)
        {
            foreach (PropertyInfo property in type.GetProperties(BindingFlags.Instance | BindingFlags.Public | BindingFlags.DeclaredOnly))
            {
                if (!property.CanRead || !property.CanWrite || property.GetIndexParameters().Length > 0
                    || skippedProperties.Contains(property.Name) || property.IsDefined(typeof(ObsoleteAttribute), true))
                {
                    continue;
                }
                try
                {
                    property.SetValue(destination, property.GetValue(source));
                }
                catch (Exception)
                {
                    // Some settings cannot be set on every kind of component; they keep their default.
                }
            }
        }
    }

    // The path of target below root, as "child/grandchild" (empty for root itself).
    public static string GetRelativePath(Transform root, Transform target)
    {
        string path = string.Empty;
        for (Transform current = target; current != null && current != root; current = current.parent)
        {
            path = path.Length == 0 ? current.name : current.name + "/" + path;
        }
        return path;
    }

    // Like Object.FindObjectOfType, but also finds components on inactive objects of the loaded
    // scenes.
    public static T FindObjectOfType<T>() where T : Component
    {
        T found = UnityEngine.Object.FindObjectOfType<T>();
        if (found != null)
        {
            return found;
        }

        for (int i = 0; i < SceneManager.sceneCount; i++)
        {
            Scene scene = SceneManager.GetSceneAt(i);
            if (!scene.isLoaded)
            {
                continue;
            }
            foreach (GameObject root in scene.GetRootGameObjects())
            {
                found = root.GetComponentInChildren<T>(true);
                if (found != null)
                {
                    return found;
                }
            }
        }
        return null;
    }
}
