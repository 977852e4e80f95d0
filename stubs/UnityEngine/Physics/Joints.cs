// Stand-in for UnityEngine's Joint, HingeJoint, FixedJoint and the joint structs (Unity physics, not available here): values kept; the driver's fixed step (StandIn/Physics.cs) has a hinge's body follow its connected body, turning about its axis only (within its limits while they are on).
namespace UnityEngine
{
    public partial struct JointSpring
    {
        public float spring;
        public float targetPosition;
    }

    public partial struct JointMotor
    {
        public float force { get; set; }
    }

    public partial struct JointLimits
    {
        public float min { get; set; }
        public float max { get; set; }
        public float bounciness { get; set; }
    }

    public partial class Joint : Component
    {
        [SerializeField] Rigidbody m_ConnectedBody;
        [SerializeField] Vector3 m_Anchor;
        [SerializeField] Vector3 m_Axis = Vector3.right;
        [SerializeField] Vector3 m_ConnectedAnchor;
        [SerializeField] bool m_AutoConfigureConnectedAnchor = true;
        [SerializeField] float m_BreakForce = float.PositiveInfinity;
        [SerializeField] float m_BreakTorque = float.PositiveInfinity;
        [SerializeField] bool m_EnableCollision;

        // Joining a body sets the connected anchor where the anchor is now (in that body's space, or
        // in the world without one), as Unity's automatic setting does.
        public Rigidbody connectedBody { get => m_ConnectedBody; set { m_ConnectedBody = value; AnchorHere(); } }
        // Also the body's rotation in the connected body's (or the world's) frame then, and how far it
        // has turned about the axis since, with the connected body's spin that it last took on.
        internal bool anchored;
        internal Quaternion restRotation;
        internal float turned;
        internal Vector3 carried;
        internal void AnchorHere()
        {
            Vector3 world = transform.TransformPoint(m_Anchor);
            if (m_AutoConfigureConnectedAnchor) m_ConnectedAnchor = m_ConnectedBody ? m_ConnectedBody.transform.InverseTransformPoint(world) : world;
            restRotation = Quaternion.Inverse(m_ConnectedBody ? m_ConnectedBody.rotation : Quaternion.identity) * transform.rotation;
            turned = 0f;
            anchored = true;
        }
        internal Vector3 ConnectedAnchorInWorld => m_ConnectedBody ? m_ConnectedBody.transform.TransformPoint(m_ConnectedAnchor) : m_ConnectedAnchor;
        public Vector3 anchor { get => m_Anchor; set => m_Anchor = value; }
        public Vector3 axis { get => m_Axis; set => m_Axis = value; }
    }

    public partial class HingeJoint : Joint
    {
        [SerializeField] bool m_UseSpring;
        [SerializeField] JointSpring m_Spring;
        [SerializeField] bool m_UseMotor;
        [SerializeField] JointMotor m_Motor;
        [SerializeField] bool m_UseLimits;
        [SerializeField] JointLimits m_Limits;

        public JointSpring spring { get => m_Spring; set => m_Spring = value; }
        public bool useLimits { get => m_UseLimits; set => m_UseLimits = value; }
        public JointLimits limits { get => m_Limits; set => m_Limits = value; }
        public float angle => 0f;
        public float velocity => 0f;
    }

    public partial class FixedJoint : Joint { }
}
