// Stand-in for UnityEngine.Physics, RaycastHit and QueryTriggerInteraction (Unity physics, not available here): casts and overlaps test the enabled colliders of active objects by their shapes; the fixed step is the driver's (StandIn/Physics.cs).
using System;
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum QueryTriggerInteraction { UseGlobal = 0, Ignore = 1, Collide = 2 }

    public partial struct RaycastHit
    {
        public Vector3 point { get; set; }
        public Vector3 normal { get; set; }
        public float distance { get; set; }
        public Vector2 textureCoord { get; set; }
        public Collider collider { get; set; }
        public Rigidbody rigidbody => collider != null ? collider.attachedRigidbody : null;
        public Transform transform
        {
            get
            {
                Rigidbody body = rigidbody;
                if (body != null) return body.transform;
                return collider != null ? collider.transform : null;
            }
        }
    }

    public static class Physics
    {
        public const int DefaultRaycastLayers = -5;
        public const int AllLayers = -1;

        internal static readonly Vector3 gravity = new Vector3(0f, -9.81f, 0f);
        // The pairs that Physics.IgnoreCollision keeps apart; the driver clears them on reset.
        internal static readonly HashSet<(Collider, Collider)> ignoredPairs = new HashSet<(Collider, Collider)>();

        // The enabled colliders of the active objects in the scene.
        internal static List<Collider> LiveColliders()
        {
            var list = new List<Collider>();
            foreach (GameObject go in StandIn.Engine.SceneObjects())
                if (go.activeInHierarchy)
                    foreach (Component c in go.components) if (c is Collider collider && collider.Live) list.Add(collider);
            return list;
        }

        // Unity's default setting (queriesHitTriggers) lets queries hit triggers.
        static IEnumerable<Collider> Candidates(int layerMask, QueryTriggerInteraction triggers) =>
            LiveColliders().Where(c => (layerMask & (1 << c.gameObject.layer)) != 0 && (!c.isTrigger || triggers != QueryTriggerInteraction.Ignore));

        public static bool Raycast(Vector3 origin, Vector3 direction, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(origin, direction, out _, maxDistance, layerMask, queryTriggerInteraction);
        public static bool Raycast(Vector3 origin, Vector3 direction, out RaycastHit hitInfo, float maxDistance = Mathf.Infinity, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            hitInfo = default;
            if (direction.sqrMagnitude < 1e-12f) return false;
            direction = direction.normalized;
            bool found = false;
            var hit = new RaycastHit();
            foreach (Collider c in Candidates(layerMask, queryTriggerInteraction))
                if (c.Cast(origin, direction, maxDistance, ref hit)) { hitInfo = hit; maxDistance = hit.distance; found = true; }
            return found;
        }
        public static bool Linecast(Vector3 start, Vector3 end, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Raycast(start, end - start, out _, (end - start).magnitude, layerMask, queryTriggerInteraction);

        public static Collider[] OverlapBox(Vector3 center, Vector3 halfExtents, Quaternion orientation = default, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            // A default (all-zero) quaternion is no turn.
            Quaternion turn = orientation.w == 0f && orientation.x == 0f && orientation.y == 0f && orientation.z == 0f ? Quaternion.identity : orientation;
            Vector3 Box(Vector3 d)
            {
                Vector3 local = Quaternion.Inverse(turn) * d;
                return center + turn * new Vector3(Mathf.Sign(local.x) * halfExtents.x, Mathf.Sign(local.y) * halfExtents.y, Mathf.Sign(local.z) * halfExtents.z);
            }
            return Overlapping(Box, layerMask, queryTriggerInteraction);
        }
        public static int OverlapBoxNonAlloc(Vector3 center, Vector3 halfExtents, Collider[] results, Quaternion orientation = default, int mask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
        {
            Collider[] found = OverlapBox(center, halfExtents, orientation, mask, queryTriggerInteraction);
            int count = Math.Min(found.Length, results.Length);
            Array.Copy(found, results, count);
            return count;
        }
        public static Collider[] OverlapSphere(Vector3 position, float radius, int layerMask = AllLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlapping(d => position + d.normalized * radius, layerMask, queryTriggerInteraction);
        public static bool CheckSphere(Vector3 position, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => OverlapSphere(position, radius, layerMask, queryTriggerInteraction).Length > 0;
        public static bool CheckCapsule(Vector3 start, Vector3 end, float radius, int layerMask = DefaultRaycastLayers, QueryTriggerInteraction queryTriggerInteraction = QueryTriggerInteraction.UseGlobal)
            => Overlapping(d => (Vector3.Dot(end - start, d) >= 0f ? end : start) + d.normalized * radius, layerMask, queryTriggerInteraction).Length > 0;

        static Collider[] Overlapping(Func<Vector3, Vector3> shape, int layerMask, QueryTriggerInteraction triggers)
            => Candidates(layerMask, triggers).Where(c => Overlap(shape, c.Support)).ToArray();

        public static void IgnoreCollision(Collider collider1, Collider collider2, bool ignore = true)
        {
            if (ignore) { ignoredPairs.Add((collider1, collider2)); ignoredPairs.Add((collider2, collider1)); }
            else { ignoredPairs.Remove((collider1, collider2)); ignoredPairs.Remove((collider2, collider1)); }
        }

        // Whether two convex shapes, each given by its farthest point along a direction, share a
        // point (GJK: does their difference hold the origin). Shapes that only touch may go either way.
        internal static bool Overlap(Func<Vector3, Vector3> a, Func<Vector3, Vector3> b)
        {
            Vector3 Support(Vector3 d) => a(d) - b(-d);
            var simplex = new List<Vector3> { Support(Vector3.right) };
            Vector3 direction = -simplex[0];
            for (int i = 0; i < 64; i++)
            {
                if (direction.sqrMagnitude < 1e-14f) return true;
                Vector3 p = Support(direction);
                if (Vector3.Dot(p, direction) < 0f) return false;
                simplex.Add(p);
                if (Enclose(simplex, ref direction)) return true;
            }
            return true;
        }

        // Keeps the part of the simplex (newest point last) nearest the origin and the direction
        // toward the origin from it; true when the simplex holds the origin.
        static bool Enclose(List<Vector3> s, ref Vector3 direction)
        {
            Vector3 a = s[s.Count - 1], ao = -a;
            if (s.Count == 2) return Line(s, s[0], a, ref direction);
            if (s.Count == 3) return Triangle(s, s[1], s[0], a, ref direction);
            Vector3 b = s[2], c = s[1], d = s[0];
            foreach (var (p, q, other) in new[] { (b, c, d), (c, d, b), (d, b, c) })
            {
                Vector3 n = Vector3.Cross(p - a, q - a);
                if (Vector3.Dot(n, other - a) > 0f) n = -n;
                if (Vector3.Dot(n, ao) > 0f) return Triangle(s, p, q, a, ref direction);
            }
            return true;
        }
        static bool Line(List<Vector3> s, Vector3 b, Vector3 a, ref Vector3 direction)
        {
            Vector3 ab = b - a, ao = -a;
            s.Clear();
            if (Vector3.Dot(ab, ao) > 0f) { s.Add(b); s.Add(a); direction = Vector3.Cross(Vector3.Cross(ab, ao), ab); }
            else { s.Add(a); direction = ao; }
            return false;
        }
        static bool Triangle(List<Vector3> s, Vector3 b, Vector3 c, Vector3 a, ref Vector3 direction)
        {
            Vector3 ab = b - a, ac = c - a, ao = -a, abc = Vector3.Cross(ab, ac);
            if (Vector3.Dot(Vector3.Cross(abc, ac), ao) > 0f)
            {
                if (Vector3.Dot(ac, ao) > 0f) { s.Clear(); s.Add(c); s.Add(a); direction = Vector3.Cross(Vector3.Cross(ac, ao), ac); return false; }
                return Line(s, b, a, ref direction);
            }
            if (Vector3.Dot(Vector3.Cross(ab, abc), ao) > 0f) return Line(s, b, a, ref direction);
            s.Clear();
            if (Vector3.Dot(abc, ao) >= 0f) { s.Add(c); s.Add(b); direction = abc; }
            else { s.Add(b); s.Add(c); direction = -abc; }
            s.Add(a);
            return false;
        }
    }
}
