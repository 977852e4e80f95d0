// Stand-in for Obi Rope's actors, solver, rope, cursor, renderer and distance constraints (Obi physics package, not available here): the rope lays its particles along its curve and keeps them; nothing is simulated.
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    [Flags]
    public enum ParticleData
    {
        NONE = 0,
        ACTIVE_STATUS = 1 << 0,
        POSITIONS = 1 << 1,
        ORIENTATIONS = 1 << 2,
        VELOCITIES = 1 << 3,
        INV_MASSES = 1 << 4,
        PRINCIPAL_RADII = 1 << 5,
        PHASES = 1 << 6,
        ALL = ~0,
    }

    public partial class ObiSolver : MonoBehaviour
    {
        [NonSerialized] public List<ObiActor> actors = new List<ObiActor>();
    }

    public abstract partial class ObiActor : MonoBehaviour
    {
        [SerializeField] protected ObiSolver solver;
        [SerializeField] protected bool initialized;

        public bool[] active;
        public Vector3[] positions;
        public float[] invMasses;
        public Vector3[] principalRadii;
        public int[] phases;

        public ObiSolver Solver
        {
            get => solver;
            set
            {
                if (solver == value) return;
                RemoveFromSolver(null);
                solver = value;
            }
        }

        public bool InSolver => solver != null && solver.actors.Contains(this);

        // True when the actor joins its solver; false without a solver, before initialization, or
        // when it is already in.
        public virtual bool AddToSolver(object info)
        {
            if (solver == null || !initialized || InSolver) return false;
            solver.actors.Add(this);
            return true;
        }

        public virtual bool RemoveFromSolver(object info) => solver != null && solver.actors.Remove(this);

        // The particle data lives on the actor itself, so there is nothing to copy.
        public void PushDataToSolver(ParticleData data = ParticleData.ALL) { }

        public Vector3 GetParticlePosition(int index) => transform.TransformPoint(positions[index]);

        protected virtual void OnDestroy() => RemoveFromSolver(null);
    }

    public partial class ObiRope : ObiActor
    {
        public ObiCurve ropePath;
        public float thickness = 0.05f;
        public float resolution = 0.5f;
        public int pooledParticles = 10;

        [SerializeField] int usedParticles;
        [SerializeField] int totalParticles;
        [SerializeField] float restLength;
        [SerializeField] float interParticleDistance;
        [SerializeField] ObiDistanceConstraints distanceConstraints = new ObiDistanceConstraints();

        public int UsedParticles => usedParticles;
        public ObiDistanceConstraints DistanceConstraints => distanceConstraints;
        public float RestLength
        {
            get => restLength;
            internal set => restLength = Mathf.Max(0f, value);
        }

        // The package bakes a rope's particles in the editor; here a rope that arrives without
        // them builds them when it wakes.
        void Awake()
        {
            if (!initialized) Build();
        }

        public IEnumerator GeneratePhysicRepresentationForMesh()
        {
            Build();
            yield break;
        }

        // Particles are spaced evenly along the path, about resolution per thickness of length;
        // the pool holds spare inactive particles for lengthening.
        void Build()
        {
            RemoveFromSolver(null);
            ObiCurve path = ropePath != null ? ropePath : GetComponent<ObiCurve>();
            if (path == null) path = gameObject.AddComponent<ObiCurve>();

            restLength = path.RecalculateSplineLenght(0.00001f, 7);
            usedParticles = Mathf.Max(2, Mathf.CeilToInt(restLength / thickness * resolution) + (path.Closed ? 0 : 1));
            totalParticles = usedParticles + Mathf.Max(0, pooledParticles);
            int segments = path.Closed ? usedParticles : usedParticles - 1;
            interParticleDistance = restLength / segments;

            active = new bool[totalParticles];
            positions = new Vector3[totalParticles];
            invMasses = new float[totalParticles];
            principalRadii = new Vector3[totalParticles];
            phases = new int[totalParticles];
            for (int i = 0; i < totalParticles; i++)
            {
                active[i] = i < usedParticles;
                invMasses[i] = 1f;
                principalRadii[i] = Vector3.one * thickness;
                float along = Mathf.Min(i, usedParticles - 1) * interParticleDistance;
                positions[i] = path.GetPositionAt(path.GetMuAtLenght(along));
            }

            var batch = new ObiConstraintBatch();
            for (int i = 0; i < segments; i++)
            {
                batch.springIndices.Add(i);
                batch.springIndices.Add((i + 1) % usedParticles);
                batch.restLengths.Add(interParticleDistance);
            }
            distanceConstraints.batches.Clear();
            distanceConstraints.batches.Add(batch);
            initialized = true;
        }
    }

    [Serializable]
    public partial class ObiConstraintBatch
    {
        public List<int> springIndices = new List<int>();
        public List<float> restLengths = new List<float>();

        public int ConstraintCount => springIndices.Count / 2;
    }

    [Serializable]
    public partial class ObiDistanceConstraints
    {
        public List<ObiConstraintBatch> batches = new List<ObiConstraintBatch>();

        public ObiConstraintBatch GetFirstBatch() => batches.Count > 0 ? batches[0] : null;
    }

    public partial class ObiRopeCursor : MonoBehaviour
    {
        [Range(0f, 1f)] public float normalizedCoord;
        public bool direction = true;

        // Sets the rope's rest length; with no simulation the particles stay where they are.
        public void ChangeLength(float newLength)
        {
            ObiRope rope = GetComponent<ObiRope>();
            if (rope != null) rope.RestLength = newLength;
        }
    }

    public partial class ObiRopeExtrudedRenderer : MonoBehaviour
    {
        public float sectionThicknessScale = 0.8f;
    }
}
