// The stand-in engine's driver (not a Unity name): the fixed physics step – bodies move by their
// velocities and stop against colliders, with no bounce or friction, kinematic bodies take the velocities
// of their moves, hinges follow their connected bodies – and the trigger contacts after it.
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
            float dt = Time.fixedDeltaTime;
            Rigidbody[] bodies = SceneObjects().Where(g => g.activeInHierarchy).SelectMany(g => g.components.OfType<Rigidbody>()).ToArray();
            // Kinematic bodies first, so that the hinges joined to them follow where they went.
            foreach (Rigidbody body in bodies.Where(b => b.isKinematic)) TakeMoves(body, dt);
            foreach (Rigidbody body in bodies.Where(b => !b.isKinematic))
            {
                HingeJoint hinge = body.GetComponent<HingeJoint>();
                if (hinge) Follow(body, hinge, dt); else Move(body, colliders, dt);
                body.movedFrom = null;
                body.turnedFrom = null;
            }
            SendContacts(colliders);
        }

        // A kinematic body moved in this step has the velocities that took it there; one that stopped
        // moving has none.
        static void TakeMoves(Rigidbody body, float dt)
        {
            bool moved = body.movedFrom != null || body.turnedFrom != null;
            if (moved || body.moved)
            {
                body.velocity = (body.position - (body.movedFrom ?? body.position)) / dt;
                (body.rotation * Quaternion.Inverse(body.turnedFrom ?? body.rotation)).ToAngleAxis(out float angle, out Vector3 axis);
                body.angularVelocity = axis * (Mathf.DeltaAngle(0f, angle) * Mathf.Deg2Rad / dt);
            }
            body.moved = moved;
            body.movedFrom = null;
            body.turnedFrom = null;
        }

        // A hinge's body keeps its pose in its connected body's frame (the world's without one) but for
        // its turn about the hinge's axis, which its own spin there drives (within the limits while they
        // are on); its anchor stays on the connected anchor. It has the velocity of that motion, and the
        // connected body's spin with its own.
        static void Follow(Rigidbody body, HingeJoint hinge, float dt)
        {
            if (!hinge.anchored) hinge.AnchorHere();
            Transform t = body.transform;
            Rigidbody joined = hinge.connectedBody;
            float spin = Vector3.Dot(body.angularVelocity - hinge.carried, t.TransformDirection(hinge.axis).normalized) * Mathf.Clamp01(1f - body.angularDrag * dt);
            hinge.turned += spin * dt * (180f / Mathf.PI);
            if (hinge.useLimits && (hinge.turned < hinge.limits.min || hinge.turned > hinge.limits.max))
            {
                hinge.turned = Mathf.Clamp(hinge.turned, hinge.limits.min, hinge.limits.max);
                spin = 0f;
            }
            Vector3 before = t.position;
            t.rotation = (joined ? joined.rotation : Quaternion.identity) * hinge.restRotation * Quaternion.AngleAxis(hinge.turned, hinge.axis);
            t.position += hinge.ConnectedAnchorInWorld - t.TransformPoint(hinge.anchor);
            hinge.carried = joined ? joined.angularVelocity : Vector3.zero;
            body.velocity = (t.position - before) / dt;
            body.angularVelocity = Vector3.ClampMagnitude(hinge.carried + t.TransformDirection(hinge.axis).normalized * spin, body.maxAngularVelocity);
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
