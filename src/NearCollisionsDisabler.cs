using System.Collections.Generic;
using UnityEngine;

// While an object is carried, it does not collide with what was around it when it was picked up,
// so pulling it out of a tight spot does not knock the neighbours away.
public static class NearCollisionsDisabler
{
    static readonly Dictionary<GameObject, List<(Collider own, Collider other)>> ignored = new Dictionary<GameObject, List<(Collider, Collider)>>();

    public static void Add(GameObject gameObject, Vector3 center, float radius)
    {
        if (gameObject == null)
        {
            return;
        }
        Remove(gameObject);

        Collider[] own = gameObject.GetComponentsInChildren<Collider>();
        var pairs = new List<(Collider, Collider)>();
        foreach (Collider other in Physics.OverlapSphere(center, radius, Physics.AllLayers, QueryTriggerInteraction.Ignore))
        {
            if (other.transform.IsChildOf(gameObject.transform))
            {
                continue;
            }
            foreach (Collider collider in own)
            {
                if (collider.isTrigger)
                {
                    continue;
                }
                Physics.IgnoreCollision(collider, other, true);
                pairs.Add((collider, other));
            }
        }
        ignored[gameObject] = pairs;
    }

    public static void Remove(GameObject gameObject)
    {
        if (ReferenceEquals(gameObject, null) || !ignored.TryGetValue(gameObject, out var pairs))
        {
            return;
        }
        ignored.Remove(gameObject);

        foreach (var (own, other) in pairs)
        {
            if (own != null && other != null)
            {
                Physics.IgnoreCollision(own, other, false);
            }
        }
    }
}
