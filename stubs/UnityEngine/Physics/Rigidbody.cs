// Stand-in for UnityEngine.Rigidbody and its enums (Unity physics, not available here): values kept, moves set the transform (a kinematic body gets the velocities of its moves in the step), forces change the velocities at once; the driver's fixed step (StandIn/Physics.cs) moves the body.
using System;

namespace UnityEngine
{
    public enum ForceMode { Force = 0, Impulse = 1, VelocityChange = 2, Acceleration = 5 }
    public enum RigidbodyInterpolation { None, Interpolate, Extrapolate }
    public enum CollisionDetectionMode { Discrete, Continuous, ContinuousDynamic, ContinuousSpeculative }

    [Flags]
    public enum RigidbodyConstraints
    {
        None = 0,
        FreezePositionX = 2, FreezePositionY = 4, FreezePositionZ = 8,
        FreezeRotationX = 16, FreezeRotationY = 32, FreezeRotationZ = 64,
        FreezePosition = 14, FreezeRotation = 112, FreezeAll = 126
    }

    public partial class Rigidbody : Component
    {
        [SerializeField] float m_Mass = 1f;
        [SerializeField] float m_Drag;
        [SerializeField] float m_AngularDrag = 0.05f;
        [SerializeField] bool m_UseGravity = true;
        [SerializeField] bool m_IsKinematic;
        [SerializeField] RigidbodyInterpolation m_Interpolate;
        [SerializeField] RigidbodyConstraints m_Constraints;
        [SerializeField] CollisionDetectionMode m_CollisionDetection;
        Vector3 centerOfMassValue, inertiaTensorValue = Vector3.one;
        Quaternion inertiaTensorRotationValue = Quaternion.identity;

        public Vector3 velocity { get; set; }
        public Vector3 angularVelocity { get; set; }
        public float mass { get => m_Mass; set => m_Mass = value; }
        public float drag { get => m_Drag; set => m_Drag = value; }
        internal float angularDrag => m_AngularDrag;
        public bool useGravity { get => m_UseGravity; set => m_UseGravity = value; }
        public bool isKinematic { get => m_IsKinematic; set => m_IsKinematic = value; }
        public RigidbodyConstraints constraints { get => m_Constraints; set => m_Constraints = value; }
        public CollisionDetectionMode collisionDetectionMode { get => m_CollisionDetection; set => m_CollisionDetection = value; }
        public bool freezeRotation
        {
            get => (m_Constraints & RigidbodyConstraints.FreezeRotation) == RigidbodyConstraints.FreezeRotation;
            set => m_Constraints = value ? m_Constraints | RigidbodyConstraints.FreezeRotation : m_Constraints & ~RigidbodyConstraints.FreezeRotation;
        }
        public float maxAngularVelocity { get; set; } = 7f;
        public bool detectCollisions { get; set; } = true;

        public Vector3 position { get => transform.position; set => transform.position = value; }
        public Quaternion rotation { get => transform.rotation; set => transform.rotation = value; }
        public Vector3 worldCenterOfMass => transform.TransformPoint(centerOfMassValue);
        public Vector3 inertiaTensor { get => inertiaTensorValue; set => inertiaTensorValue = value; }
        public Quaternion inertiaTensorRotation { get => inertiaTensorRotationValue; set => inertiaTensorRotationValue = value; }
        public void ResetInertiaTensor() { inertiaTensorValue = Vector3.one; inertiaTensorRotationValue = Quaternion.identity; }

        // Moves set the transform; where a step's moves started from gives a kinematic body the
        // velocities that take it there in that step (the driver's fixed step), and none in a step without.
        internal Vector3? movedFrom;
        internal Quaternion? turnedFrom;
        internal bool moved;
        public void MovePosition(Vector3 position) { movedFrom ??= transform.position; transform.position = position; }
        public void MoveRotation(Quaternion rot) { turnedFrom ??= transform.rotation; transform.rotation = rot; }
        public Vector3 GetPointVelocity(Vector3 worldPoint) => velocity + Vector3.Cross(angularVelocity, worldPoint - worldCenterOfMass);

        // At rest: neither moving nor turning (the fixed step stops a body that lies on something).
        public bool IsSleeping() => velocity.sqrMagnitude < 1e-4f && angularVelocity.sqrMagnitude < 1e-4f;
        public void Sleep() { velocity = Vector3.zero; angularVelocity = Vector3.zero; }

        // The velocity change that a force in the given mode makes over one fixed step.
        Vector3 Change(Vector3 force, ForceMode mode, float perMass) =>
            mode == ForceMode.VelocityChange ? force : mode == ForceMode.Acceleration ? force * Time.fixedDeltaTime
            : mode == ForceMode.Impulse ? force * perMass : force * (perMass * Time.fixedDeltaTime);

        public void AddForce(Vector3 force, ForceMode mode = ForceMode.Force)
        {
            if (!m_IsKinematic) velocity += Change(force, mode, 1f / m_Mass);
        }
        public void AddForce(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddForce(new Vector3(x, y, z), mode);
        // The torque is about the body's own axes, each turned against its inertia.
        public void AddRelativeTorque(Vector3 torque, ForceMode mode = ForceMode.Force)
        {
            if (m_IsKinematic) return;
            Vector3 change = Change(torque, mode, 1f);
            if (mode == ForceMode.Force || mode == ForceMode.Impulse)
                change = new Vector3(change.x / inertiaTensorValue.x, change.y / inertiaTensorValue.y, change.z / inertiaTensorValue.z);
            angularVelocity += transform.rotation * change;
        }
        public void AddRelativeTorque(float x, float y, float z, ForceMode mode = ForceMode.Force) => AddRelativeTorque(new Vector3(x, y, z), mode);
        public void AddForceAtPosition(Vector3 force, Vector3 position, ForceMode mode = ForceMode.Force)
        {
            AddForce(force, mode);
            AddRelativeTorque(Quaternion.Inverse(transform.rotation) * Vector3.Cross(position - worldCenterOfMass, force), mode);
        }
    }
}
