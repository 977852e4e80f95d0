// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and PhysicMaterial (Unity physics, not available here): values kept; each shape in world space answers rays and gives its farthest point along a direction for the overlap tests.
using System;

namespace UnityEngine
{
    public enum PhysicMaterialCombine { Average = 0, Multiply = 1, Minimum = 2, Maximum = 3 }

    public partial class PhysicMaterial : Object
    {
        public float dynamicFriction = 0.6f;
        public float staticFriction = 0.6f;
        public float bounciness;
        public PhysicMaterialCombine frictionCombine;
        public PhysicMaterialCombine bounceCombine;

        public PhysicMaterial() { }
        public PhysicMaterial(string name) { this.name = name; }
    }

    public partial class Collider : Component
    {
        [SerializeField] bool m_Enabled = true;
        [SerializeField] bool m_IsTrigger;
        [SerializeField] PhysicMaterial m_Material;
        bool materialInstanced;

        public bool enabled { get => m_Enabled; set => m_Enabled = value; }
        public bool isTrigger { get => m_IsTrigger; set => m_IsTrigger = value; }
        public Rigidbody attachedRigidbody => GetComponentInParent<Rigidbody>();
        public PhysicMaterial sharedMaterial { get => m_Material; set { m_Material = value; materialInstanced = false; } }
        // Reading material gives this collider its own copy of the shared one, as Unity does.
        public PhysicMaterial material
        {
            get
            {
                if (!materialInstanced)
                {
                    PhysicMaterial src = m_Material;
                    var copy = new PhysicMaterial((src != null ? src.name : "Default") + " (Instance)");
                    if (src != null)
                    {
                        copy.dynamicFriction = src.dynamicFriction; copy.staticFriction = src.staticFriction; copy.bounciness = src.bounciness;
                        copy.frictionCombine = src.frictionCombine; copy.bounceCombine = src.bounceCombine;
                    }
                    m_Material = copy;
                    materialInstanced = true;
                }
                return m_Material;
            }
            set => sharedMaterial = value;
        }

        /// <summary>
        /// The bounds are worked out whether or not the collider is live. Unity gives an empty box
        /// for a disabled collider or one on an inactive object.
        /// </summary>
        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

        /// <summary>
        /// This stub gives the nearest point of the world bounding box. Unity gives the nearest
        /// point on the collider's own shape, so here a sphere or a rotated box can answer with a
        /// point outside the shape.
        /// </summary>
        public Vector3 ClosestPoint(Vector3 position) => bounds.ClosestPoint(position);

        // The world box around a local box with the given centre and size.
        internal Bounds BoxToWorld(Vector3 center, Vector3 size)
        {
            Transform t = transform;
            Vector3 half = Vector3.Scale(size * 0.5f, t.lossyScale);
            Quaternion r = t.rotation;
            Vector3 ax = r * new Vector3(half.x, 0, 0), ay = r * new Vector3(0, half.y, 0), az = r * new Vector3(0, 0, half.z);
            Vector3 ext = new Vector3(Mathf.Abs(ax.x) + Mathf.Abs(ay.x) + Mathf.Abs(az.x),
                                      Mathf.Abs(ax.y) + Mathf.Abs(ay.y) + Mathf.Abs(az.y),
                                      Mathf.Abs(ax.z) + Mathf.Abs(ay.z) + Mathf.Abs(az.z));
            return new Bounds(t.TransformPoint(center), ext * 2f);
        }
        internal float MaxScale()
        {
            Vector3 s = transform.lossyScale;
            return Mathf.Max(Mathf.Abs(s.x), Mathf.Max(Mathf.Abs(s.y), Mathf.Abs(s.z)));
        }

        // In the scene and taking part in physics: enabled on an active object.
        internal bool Live => !destroyed && m_Enabled && gameObject.activeInHierarchy;

        // The point of the shape (in world space) farthest along the direction.
        internal virtual Vector3 Support(Vector3 direction) => transform.position;

        // The first surface that a ray (of unit direction) from outside the shape meets within
        // maxDistance; a ray that starts inside meets nothing, as in Unity.
        internal virtual bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit) => false;

        internal static Vector3 Linear(Matrix4x4 m, Vector3 v) => new Vector3(
            m.m00 * v.x + m.m01 * v.y + m.m02 * v.z, m.m10 * v.x + m.m11 * v.y + m.m12 * v.z, m.m20 * v.x + m.m21 * v.y + m.m22 * v.z);
        internal static Vector3 LinearTransposed(Matrix4x4 m, Vector3 v) => new Vector3(
            m.m00 * v.x + m.m10 * v.y + m.m20 * v.z, m.m01 * v.x + m.m11 * v.y + m.m21 * v.z, m.m02 * v.x + m.m12 * v.y + m.m22 * v.z);

        // A ray against the capsule around segment a–b (a sphere when a equals b).
        internal bool CastRounded(Vector3 origin, Vector3 direction, float maxDistance, Vector3 a, Vector3 b, float radius, ref RaycastHit hit)
        {
            Vector3 axis = b - a;
            float length = axis.magnitude;
            axis = length > 1e-6f ? axis / length : Vector3.zero;
            if ((origin - ClosestOnSegment(origin, a, axis, length)).sqrMagnitude <= radius * radius) return false;
            float best = float.PositiveInfinity;
            foreach (Vector3 end in new[] { a, b })
            {
                Vector3 m = origin - end;
                float half = Vector3.Dot(m, direction), c = m.sqrMagnitude - radius * radius, disc = half * half - c;
                if (disc >= 0f) best = Mathf.Min(best, -half - Mathf.Sqrt(disc));
            }
            if (length > 1e-6f)
            {
                Vector3 m = origin - a, mPerp = m - axis * Vector3.Dot(m, axis), dPerp = direction - axis * Vector3.Dot(direction, axis);
                float qa = dPerp.sqrMagnitude, qb = Vector3.Dot(mPerp, dPerp), qc = mPerp.sqrMagnitude - radius * radius;
                if (qa > 1e-12f && qb * qb - qa * qc >= 0f)
                {
                    float t = (-qb - Mathf.Sqrt(qb * qb - qa * qc)) / qa, along = Vector3.Dot(m + direction * t, axis);
                    if (along >= 0f && along <= length) best = Mathf.Min(best, t);
                }
            }
            if (best < 0f || best > maxDistance) return false;
            Vector3 point = origin + direction * best;
            return Hit(ref hit, point, (point - ClosestOnSegment(point, a, axis, length)).normalized, best);
        }
        static Vector3 ClosestOnSegment(Vector3 p, Vector3 a, Vector3 axis, float length) => a + axis * Mathf.Clamp(Vector3.Dot(p - a, axis), 0f, length);

        internal bool Hit(ref RaycastHit hit, Vector3 point, Vector3 normal, float distance)
        {
            // Only point, normal, distance, collider and, for meshes, textureCoord are filled. In
            // Unity a mesh hit also reports triangleIndex and barycentricCoordinate.
            hit = new RaycastHit { point = point, normal = normal, distance = distance, collider = this };
            return true;
        }
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds WorldBounds() => BoxToWorld(m_Center, m_Size);

        internal override Vector3 Support(Vector3 direction)
        {
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 local = LinearTransposed(m, direction), half = m_Size * 0.5f;
            return m.MultiplyPoint3x4(m_Center + new Vector3(Mathf.Sign(local.x) * half.x, Mathf.Sign(local.y) * half.y, Mathf.Sign(local.z) * half.z));
        }

        // Slabs in the box's own space, where the ray's parameter is still the world distance.
        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            Matrix4x4 toLocal = transform.worldToLocalMatrix;
            Vector3 o = toLocal.MultiplyPoint3x4(origin), d = Linear(toLocal, direction), half = m_Size * 0.5f;
            float enter = float.NegativeInfinity, exit = float.PositiveInfinity;
            int face = 0;
            for (int i = 0; i < 3; i++)
            {
                float low = m_Center[i] - Mathf.Abs(half[i]), high = m_Center[i] + Mathf.Abs(half[i]);
                if (Mathf.Abs(d[i]) < 1e-12f)
                {
                    if (o[i] < low || o[i] > high) return false;
                    continue;
                }
                float t1 = (low - o[i]) / d[i], t2 = (high - o[i]) / d[i];
                if (Mathf.Min(t1, t2) > enter) { enter = Mathf.Min(t1, t2); face = i; }
                exit = Mathf.Min(exit, Mathf.Max(t1, t2));
            }
            if (enter > exit || enter < 0f || enter > maxDistance) return false;
            Vector3 normal = Vector3.zero;
            normal[face] = -Mathf.Sign(d[face]);
            return Hit(ref hit, origin + direction * enter, LinearTransposed(toLocal, normal).normalized, enter);
        }
    }

    public partial class SphereCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        internal override Bounds WorldBounds()
        {
            float r = m_Radius * MaxScale();
            return new Bounds(transform.TransformPoint(m_Center), new Vector3(r, r, r) * 2f);
        }

        internal override Vector3 Support(Vector3 direction) => transform.TransformPoint(m_Center) + direction.normalized * (m_Radius * MaxScale());
        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            Vector3 c = transform.TransformPoint(m_Center);
            return CastRounded(origin, direction, maxDistance, c, c, m_Radius * MaxScale(), ref hit);
        }
    }

    public partial class CapsuleCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] float m_Radius = 0.5f;
        [SerializeField] float m_Height = 2f;
        [SerializeField] int m_Direction = 1;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public float radius { get => m_Radius; set => m_Radius = value; }
        public float height { get => m_Height; set => m_Height = value; }
        // 0, 1 or 2: the local X, Y or Z axis.
        public int direction { get => m_Direction; set => m_Direction = value; }
        internal override Bounds WorldBounds()
        {
            Vector3 size = new Vector3(m_Radius * 2f, m_Radius * 2f, m_Radius * 2f);
            size[Mathf.Clamp(m_Direction, 0, 2)] = Mathf.Max(m_Height, m_Radius * 2f);
            return BoxToWorld(m_Center, size);
        }

        // The segment between the two end spheres' centres, and their radius, in world space: the
        // height scales with the axis, the radius with the larger of the other two scales.
        void Segment(out Vector3 a, out Vector3 b, out float radius)
        {
            int axis = Mathf.Clamp(m_Direction, 0, 2);
            Vector3 scale = transform.lossyScale, along = Vector3.zero;
            along[axis] = 1f;
            radius = m_Radius * Mathf.Max(Mathf.Abs(scale[(axis + 1) % 3]), Mathf.Abs(scale[(axis + 2) % 3]));
            float half = Mathf.Max(m_Height * Mathf.Abs(scale[axis]) * 0.5f - radius, 0f);
            Vector3 c = transform.TransformPoint(m_Center), offset = transform.TransformDirection(along) * half;
            a = c - offset; b = c + offset;
        }
        internal override Vector3 Support(Vector3 direction)
        {
            Segment(out Vector3 a, out Vector3 b, out float radius);
            return (Vector3.Dot(b - a, direction) >= 0f ? b : a) + direction.normalized * radius;
        }
        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            Segment(out Vector3 a, out Vector3 b, out float radius);
            return CastRounded(origin, direction, maxDistance, a, b, radius, ref hit);
        }
    }

    public partial class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_Convex;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get => m_Convex; set => m_Convex = value; }

        internal override Bounds WorldBounds() => m_Mesh ? Renderer.ToWorld(m_Mesh.bounds, transform.localToWorldMatrix) : base.WorldBounds();

        // For overlaps the mesh counts as the hull of its vertices.
        internal override Vector3 Support(Vector3 direction)
        {
            // The hull is used whether or not convex is set. Unity tests a non-convex mesh
            // collider by its triangles, so here a shape lying in a hollow of the mesh counts as
            // overlapping.
            Vector3[] vertices = m_Mesh ? m_Mesh.vertices : new Vector3[0];
            if (vertices.Length == 0) return transform.position;
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3 local = LinearTransposed(m, direction), best = vertices[0];
            foreach (Vector3 v in vertices) if (Vector3.Dot(v, local) > Vector3.Dot(best, local)) best = v;
            return m.MultiplyPoint3x4(best);
        }

        // A ray meets the triangles from their front (clockwise) side; the hit gives the UV there.
        internal override bool Cast(Vector3 origin, Vector3 direction, float maxDistance, ref RaycastHit hit)
        {
            // The convex flag is not read here, so the mesh's own triangles are always tested.
            // Unity casts against the convex hull when convex is set.
            if (!m_Mesh) return false;
            Matrix4x4 m = transform.localToWorldMatrix;
            Vector3[] vertices = Array.ConvertAll(m_Mesh.vertices, v => m.MultiplyPoint3x4(v));
            Vector2[] uv = m_Mesh.uv;
            int[] triangles = m_Mesh.triangles;
            bool found = false;
            for (int i = 0; i + 2 < triangles.Length; i += 3)
            {
                Vector3 a = vertices[triangles[i]], e1 = vertices[triangles[i + 1]] - a, e2 = vertices[triangles[i + 2]] - a;
                Vector3 normal = Vector3.Cross(e1, e2), p = Vector3.Cross(direction, e2);
                float det = Vector3.Dot(e1, p);
                if (Vector3.Dot(normal, direction) >= 0f || Mathf.Abs(det) < 1e-12f) continue;
                Vector3 s = origin - a, q = Vector3.Cross(s, e1);
                float u = Vector3.Dot(s, p) / det, v = Vector3.Dot(direction, q) / det, t = Vector3.Dot(e2, q) / det;
                if (u < 0f || v < 0f || u + v > 1f || t < 0f || t > maxDistance) continue;
                maxDistance = t;
                found = Hit(ref hit, origin + direction * t, normal.normalized, t);
                if (uv.Length == vertices.Length)
                    hit.textureCoord = uv[triangles[i]] * (1f - u - v) + uv[triangles[i + 1]] * u + uv[triangles[i + 2]] * v;
            }
            return found;
        }
    }
}
