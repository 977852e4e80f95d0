// The stand-in engine's driver (not a Unity name): the fixed physics step – bodies move by their
// velocities and stop against colliders, with no bounce or friction – and the trigger contacts after it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace StandIn
{
    public static partial class Engine
    {
        // How far a moving body stays from what it stops against.
        const float Skin = 0.001f;
        // The collider pairs (one a trigger) that overlapped after the last step.
        static HashSet<(Collider, Collider)> touching = new HashSet<(Collider, Collider)>();
        // Each live collider's body this step.
        static readonly Dictionary<Collider, Rigidbody> bodyOf = new Dictionary<Collider, Rigidbody>();

        static partial void ResetPhysics()
        {
            touching.Clear();
            bodyOf.Clear();
            Physics.ignoredPairs.Clear();
        }

        static partial void StepPhysics()
        {
            List<Collider> colliders = Physics.LiveColliders();
            bodyOf.Clear();
            foreach (Collider c in colliders) bodyOf[c] = c.attachedRigidbody;
            foreach (GameObject go in SceneObjects().Where(g => g.activeInHierarchy).ToArray())
                foreach (Rigidbody body in go.components.OfType<Rigidbody>().ToArray())
                    if (!body.isKinematic) Move(body, colliders, Time.fixedDeltaTime);
            SendContacts(colliders);
        }

        // Gravity, drag and the constraints change the velocities; then the body moves along each
        // world axis and turns, and whatever it would move into stops that part of its motion.
        static void Move(Rigidbody body, List<Collider> colliders, float dt)
        {
            Vector3 v = body.velocity, w = body.angularVelocity;
            if (body.useGravity) v += Physics.gravity * dt;
            v *= Mathf.Clamp01(1f - body.drag * dt);
            w = Vector3.ClampMagnitude(w * Mathf.Clamp01(1f - body.angularDrag * dt), body.maxAngularVelocity);
            for (int i = 0; i < 3; i++)
            {
                if (((int)body.constraints & ((int)RigidbodyConstraints.FreezePositionX << i)) != 0) v[i] = 0f;
                if (((int)body.constraints & ((int)RigidbodyConstraints.FreezeRotationX << i)) != 0) w[i] = 0f;
            }
            Transform t = body.transform;
            HingeJoint hinge = body.GetComponent<HingeJoint>();
            if (hinge)
            {
                if (!hinge.anchored) hinge.AnchorHere();
                Vector3 axis = t.TransformDirection(hinge.axis).normalized;
                w = axis * Vector3.Dot(w, axis);
                v = Vector3.zero;
            }

            var obstacles = new List<Obstacle>();
            if (body.detectCollisions)
            {
                foreach (Collider own in colliders.Where(c => !c.isTrigger && bodyOf[c] == body))
                {
                    Bounds sweep = own.bounds;
                    sweep.Expand(2f * (v.magnitude * dt + w.magnitude * dt * sweep.extents.magnitude + 2f * Skin));
                    foreach (Collider other in colliders)
                    {
                        Rigidbody otherBody = bodyOf[other];
                        if (other.isTrigger || otherBody == body || otherBody && !otherBody.detectCollisions || Physics.ignoredPairs.Contains((own, other)) || !Near(sweep, other.bounds))
                            continue;
                        // A collider within a skin of the body stops it only from going in; one that
                        // the body already lies in lets it out or along, not further in.
                        float margin = Physics.Overlap(own.Support, other.Support) ? -1f : Physics.Overlap(Grown(own, Skin), other.Support) ? 0f : Skin;
                        obstacles.Add(new Obstacle { own = own, other = other, margin = margin });
                    }
                }
            }

            for (int i = 0; i < 3; i++)
            {
                if (v[i] == 0f) continue;
                foreach (Obstacle o in obstacles) o.depth = Depth(o.own.bounds, o.other.bounds, i);
                Vector3 start = t.position, step = Vector3.zero;
                step[i] = v[i] * dt;
                t.position = start + step;
                if (!Blocked(obstacles, i)) continue;
                float free = 0f, blocked = 1f;
                for (int k = 0; k < 12; k++)
                {
                    float mid = (free + blocked) * 0.5f;
                    t.position = start + step * mid;
                    if (Blocked(obstacles, i)) blocked = mid; else free = mid;
                }
                // A body already against the obstacle stays where it is.
                t.position = free * step.magnitude < Skin ? start : start + step * free;
                v[i] = 0f;
            }
            if (w.sqrMagnitude > 0f)
            {
                Quaternion before = t.rotation;
                t.rotation = Quaternion.AngleAxis(w.magnitude * dt * (180f / Mathf.PI), w) * before;
                if (Blocked(obstacles, -1)) { t.rotation = before; w = Vector3.zero; }
            }
            if (hinge) t.position += hinge.ConnectedAnchorInWorld - t.TransformPoint(hinge.anchor);
            body.velocity = v;
            body.angularVelocity = w;
        }

        sealed class Obstacle
        {
            public Collider own, other;
            public float margin, depth;
        }

        static Func<Vector3, Vector3> Grown(Collider c, float margin) => d => c.Support(d) + d.normalized * margin;

        // Whether the body, moved along the axis (or turned: -1), goes into an obstacle.
        static bool Blocked(List<Obstacle> obstacles, int axis)
        {
            foreach (Obstacle o in obstacles)
            {
                Bounds b = o.own.bounds;
                if (o.margin < 0f)
                {
                    if (axis >= 0 && Depth(b, o.other.bounds, axis) > o.depth + 1e-5f) return true;
                    continue;
                }
                b.Expand(2f * o.margin);
                if (Near(b, o.other.bounds) && Physics.Overlap(Grown(o.own, o.margin), o.other.Support)) return true;
            }
            return false;
        }

        static float Depth(Bounds a, Bounds b, int axis) => Mathf.Min(a.max[axis], b.max[axis]) - Mathf.Max(a.min[axis], b.min[axis]);

        static bool Near(Bounds a, Bounds b)
        {
            for (int i = 0; i < 3; i++)
                if (a.min[i] > b.max[i] + Skin || b.min[i] > a.max[i] + Skin) return false;
            return true;
        }

        // Unity's rule: a pair of overlapping colliders, one a trigger, with a rigidbody on at least
        // one side, gets OnTriggerEnter when the overlap starts and OnTriggerExit when the two move
        // apart (not when either is disabled, deactivated or destroyed), sent to the objects of both
        // colliders and of their bodies.
        static void SendContacts(List<Collider> colliders)
        {
            var now = new HashSet<(Collider, Collider)>();
            for (int i = 0; i < colliders.Count; i++)
                for (int j = i + 1; j < colliders.Count; j++)
                {
                    Collider a = colliders[i], b = colliders[j];
                    if (!a.isTrigger && !b.isTrigger || !a.Live || !b.Live) continue;
                    Rigidbody ra = bodyOf[a], rb = bodyOf[b];
                    if (ra == rb || ra && !ra.detectCollisions || rb && !rb.detectCollisions || Physics.ignoredPairs.Contains((a, b))) continue;
                    if (Near(a.bounds, b.bounds) && Physics.Overlap(a.Support, b.Support))
                        now.Add(touching.Contains((b, a)) ? (b, a) : (a, b));
                }
            var ended = touching.Where(p => !now.Contains(p) && p.Item1.Live && p.Item2.Live).ToArray();
            var started = now.Where(p => !touching.Contains(p)).ToArray();
            touching = now;
            foreach (var (a, b) in ended) { Send(a, b, "OnTriggerExit"); Send(b, a, "OnTriggerExit"); }
            foreach (var (a, b) in started) { Send(a, b, "OnTriggerEnter"); Send(b, a, "OnTriggerEnter"); }
        }

        static void Send(Collider to, Collider other, string message)
        {
            var targets = new List<GameObject> { to.gameObject };
            Rigidbody body = to.attachedRigidbody;
            if (body && body.gameObject != to.gameObject) targets.Add(body.gameObject);
            foreach (GameObject go in targets)
                if (go && go.activeInHierarchy) go.SendMessage(message, other, SendMessageOptions.DontRequireReceiver);
        }
    }
}
