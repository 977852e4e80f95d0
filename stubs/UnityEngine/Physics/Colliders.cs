// Stand-in for UnityEngine's Collider, BoxCollider, SphereCollider, CapsuleCollider, MeshCollider and PhysicMaterial (Unity physics, not available here): values kept, bounds from the transform, no simulation.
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

        public Bounds bounds => WorldBounds();
        internal virtual Bounds WorldBounds() => new Bounds(transform.position, Vector3.zero);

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
    }

    public partial class BoxCollider : Collider
    {
        [SerializeField] Vector3 m_Center;
        [SerializeField] Vector3 m_Size = Vector3.one;
        public Vector3 center { get => m_Center; set => m_Center = value; }
        public Vector3 size { get => m_Size; set => m_Size = value; }
        internal override Bounds WorldBounds() => BoxToWorld(m_Center, m_Size);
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
    }

    public partial class MeshCollider : Collider
    {
        [SerializeField] Mesh m_Mesh;
        [SerializeField] bool m_Convex;
        public Mesh sharedMesh { get => m_Mesh; set => m_Mesh = value; }
        public bool convex { get => m_Convex; set => m_Convex = value; }
    }
}
