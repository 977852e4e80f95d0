// Stand-in for Obi's ObiCollider, ObiCollisionMaterial and ObiParticleHandle (Obi physics package, not available here): they keep their settings and pinned particles; nothing collides or pulls.
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    public partial class ObiCollisionMaterial : ScriptableObject { }

    public partial class ObiCollider : MonoBehaviour
    {
        [SerializeField] Collider sourceCollider;
        [SerializeField] ObiCollisionMaterial material;
        [SerializeField] int phase;
        [SerializeField] float thickness;
        [SerializeField] bool useDistanceFields;

        public Collider SourceCollider => sourceCollider;
        public ObiCollisionMaterial CollisionMaterial { get => material; set => material = value; }
        public int Phase { get => phase; set => phase = value; }
        public float Thickness { get => thickness; set => thickness = value; }
        public bool UseDistanceFields { get => useDistanceFields; set => useDistanceFields = value; }

        void Awake()
        {
            if (sourceCollider == null) sourceCollider = GetComponent<Collider>();
        }

        public void SetSourceCollider(Collider source) => sourceCollider = source;
    }

    public partial class ObiParticleHandle : MonoBehaviour
    {
        [SerializeField] ObiActor actor;
        public bool fixOrientations;

        // Per handled particle: its index in the actor and its pose and masses, relative to this handle.
        [SerializeField] List<int> handledParticleIndices = new List<int>();
        [SerializeField] List<Vector3> handledParticlePositions = new List<Vector3>();
        [SerializeField] List<Quaternion> handledParticleOrientations = new List<Quaternion>();
        [SerializeField] List<float> handledParticleInvMasses = new List<float>();
        [SerializeField] List<float> handledParticleInvRotationalMasses = new List<float>();

        // A handle pins particles of one actor: changing the actor lets go of the old ones.
        public ObiActor Actor
        {
            get => actor;
            set
            {
                if (actor == value) return;
                RemoveAllParticles();
                actor = value;
            }
        }


        public void AddParticle(int index, Vector3 position, Quaternion orientation, float invMass, float invRotationalMass = 0f)
        {
            handledParticleIndices.Add(index);
            handledParticlePositions.Add(transform.InverseTransformPoint(position));
            handledParticleOrientations.Add(Quaternion.Inverse(transform.rotation) * orientation);
            handledParticleInvMasses.Add(invMass);
            handledParticleInvRotationalMasses.Add(invRotationalMass);
        }

        public void RemoveAllParticles()
        {
            handledParticleIndices.Clear();
            handledParticlePositions.Clear();
            handledParticleOrientations.Clear();
            handledParticleInvMasses.Clear();
            handledParticleInvRotationalMasses.Clear();
        }
    }
}
