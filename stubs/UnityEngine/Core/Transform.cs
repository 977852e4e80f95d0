// Stand-in for UnityEngine.Transform (Unity engine, not available here): the hierarchy and position, rotation and scale maths.
using System.Collections;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum Space { World, Self }

    public partial class Transform : Component, IEnumerable
    {
        internal readonly List<Transform> children = new List<Transform>();
        Transform parentRef;
        Vector3 localPos;
        Quaternion localRot = Quaternion.identity;
        Vector3 localScl = Vector3.one;

        public bool hasChanged { get; set; }
        public Transform parent { get => parentRef; set => SetParent(value, true); }
        public Transform root { get { Transform t = this; while (t.parentRef != null) t = t.parentRef; return t; } }
        public int childCount => children.Count;
        public Transform GetChild(int index) => children[index];
        /// <summary>
        /// Enumerates a copy of the child list taken when the loop starts, so children added or
        /// removed during a foreach are not seen. Unity's enumerator instead reads the live
        /// children by index at each step.
        /// </summary>
        public IEnumerator GetEnumerator() => children.ToArray().GetEnumerator();
        /// <summary>
        /// A transform with no parent always gives 0 in this stub, whereas Unity gives its index
        /// among the root objects of its scene.
        /// </summary>
        public int GetSiblingIndex() => parentRef != null ? parentRef.children.IndexOf(this) : 0;
        public bool IsChildOf(Transform p) { for (Transform t = this; t != null; t = t.parentRef) if (t == p) return true; return false; }

        public Transform Find(string n)
        {
            Transform t = this;
            foreach (string part in n.Split('/'))
            {
                Transform next = null;
                foreach (Transform c in t.children) if (c.name == part) { next = c; break; }
                if (next == null) return null;
                t = next;
            }
            return t;
        }

        public void SetParent(Transform p) => SetParent(p, true);
        public void SetParent(Transform p, bool worldPositionStays)
        {
            if (p == parentRef) return;
            Vector3 pos = position; Quaternion rot = rotation; Vector3 scl = lossyScale;
            bool wasActive = gameObject.activeInHierarchy;
            SetParentQuiet(p);
            if (worldPositionStays) { position = pos; rotation = rot; SetWorldScale(scl); }
            hasChanged = true;
            if (gameObject.IsLive && wasActive != gameObject.activeInHierarchy) StandIn.Engine.ActiveChanged(gameObject, !wasActive);
        }
        internal void TakeOver(Transform old)
        {
            localPos = old.localPos; localRot = old.localRot; localScl = old.localScl;
            parentRef = old.parentRef;
            if (parentRef != null) parentRef.children[parentRef.children.IndexOf(old)] = this;
            foreach (Transform c in old.children) { c.parentRef = this; children.Add(c); }
            old.children.Clear();
            old.destroyed = true;
        }
        internal void SetParentQuiet(Transform p)
        {
            parentRef?.children.Remove(this);
            parentRef = p;
            p?.children.Add(this);
        }
        void SetWorldScale(Vector3 scl)
        {
            Vector3 ps = parentRef != null ? parentRef.lossyScale : Vector3.one;
            localScl = new Vector3(ps.x != 0 ? scl.x / ps.x : 0, ps.y != 0 ? scl.y / ps.y : 0, ps.z != 0 ? scl.z / ps.z : 0);
        }

        public Vector3 localPosition { get => localPos; set { localPos = value; hasChanged = true; } }
        public Quaternion localRotation { get => localRot; set { localRot = value.normalized; hasChanged = true; } }
        public Vector3 localScale { get => localScl; set { localScl = value; hasChanged = true; } }
        public Vector3 localEulerAngles { get => localRot.eulerAngles; set => localRotation = Quaternion.Euler(value); }

        public Vector3 position
        {
            get => parentRef != null ? parentRef.TransformPoint(localPos) : localPos;
            set => localPosition = parentRef != null ? parentRef.InverseTransformPoint(value) : value;
        }
        public Quaternion rotation
        {
            get => parentRef != null ? parentRef.rotation * localRot : localRot;
            set => localRotation = parentRef != null ? Quaternion.Inverse(parentRef.rotation) * value : value;
        }
        public Vector3 eulerAngles { get => rotation.eulerAngles; set => rotation = Quaternion.Euler(value); }
        /// <summary>
        /// Multiplies the local scales up the parent chain component by component and ignores
        /// rotation. Unity derives lossyScale from the whole world rotation-and-scale matrix, so
        /// the two differ when a rotated child sits under a non-uniformly scaled parent.
        /// </summary>
        public Vector3 lossyScale => parentRef != null ? Vector3.Scale(parentRef.lossyScale, localScl) : localScl;

        public Vector3 forward { get => rotation * Vector3.forward; set => rotation = Quaternion.LookRotation(value); }
        public Vector3 up { get => rotation * Vector3.up; set => rotation = Quaternion.FromToRotation(Vector3.up, value); }
        public Vector3 right { get => rotation * Vector3.right; set => rotation = Quaternion.FromToRotation(Vector3.right, value); }

        public Matrix4x4 localToWorldMatrix => parentRef != null ? parentRef.localToWorldMatrix * Matrix4x4.TRS(localPos, localRot, localScl) : Matrix4x4.TRS(localPos, localRot, localScl);
        public Matrix4x4 worldToLocalMatrix => localToWorldMatrix.inverse;

        public Vector3 TransformPoint(Vector3 p)
        {
            Vector3 v = localRot * Vector3.Scale(localScl, p) + localPos;
            return parentRef != null ? parentRef.TransformPoint(v) : v;
        }
        public Vector3 TransformPoint(float x, float y, float z) => TransformPoint(new Vector3(x, y, z));
        public Vector3 InverseTransformPoint(Vector3 p)
        {
            if (parentRef != null) p = parentRef.InverseTransformPoint(p);
            return Divide(Quaternion.Inverse(localRot) * (p - localPos), localScl);
        }
        public Vector3 TransformDirection(Vector3 d) => rotation * d;
        public Vector3 TransformDirection(float x, float y, float z) => TransformDirection(new Vector3(x, y, z));
        public Vector3 InverseTransformDirection(Vector3 d) => Quaternion.Inverse(rotation) * d;
        public Vector3 TransformVector(Vector3 v) { v = localRot * Vector3.Scale(localScl, v); return parentRef != null ? parentRef.TransformVector(v) : v; }
        public Vector3 InverseTransformVector(Vector3 v)
        {
            if (parentRef != null) v = parentRef.InverseTransformVector(v);
            return Divide(Quaternion.Inverse(localRot) * v, localScl);
        }
        static Vector3 Divide(Vector3 v, Vector3 s) => new Vector3(s.x != 0 ? v.x / s.x : 0, s.y != 0 ? v.y / s.y : 0, s.z != 0 ? v.z / s.z : 0);

        public void SetPositionAndRotation(Vector3 p, Quaternion r) { position = p; rotation = r; }
        public void Translate(Vector3 t) => Translate(t, Space.Self);
        public void Translate(Vector3 t, Space relativeTo) => position += relativeTo == Space.Self ? TransformDirection(t) : t;
        public void Translate(Vector3 t, Transform relativeTo) => position += relativeTo != null ? relativeTo.TransformDirection(t) : t;
        public void Translate(float x, float y, float z) => Translate(new Vector3(x, y, z));
        public void Rotate(Vector3 eulers) => Rotate(eulers, Space.Self);
        public void Rotate(Vector3 eulers, Space relativeTo)
        {
            Quaternion q = Quaternion.Euler(eulers);
            if (relativeTo == Space.Self) localRotation = localRot * q;
            else rotation = q * rotation;
        }
        public void Rotate(float x, float y, float z) => Rotate(new Vector3(x, y, z));
        public void Rotate(float x, float y, float z, Space relativeTo) => Rotate(new Vector3(x, y, z), relativeTo);
        public void Rotate(Vector3 axis, float angle) => Rotate(axis, angle, Space.Self);
        public void Rotate(Vector3 axis, float angle, Space relativeTo)
        {
            if (relativeTo == Space.Self) localRotation = localRot * Quaternion.AngleAxis(angle, axis);
            else rotation = Quaternion.AngleAxis(angle, axis) * rotation;
        }
        public void RotateAround(Vector3 point, Vector3 axis, float angle)
        {
            Quaternion q = Quaternion.AngleAxis(angle, axis);
            position = point + q * (position - point);
            rotation = q * rotation;
        }
        public void LookAt(Transform target) => LookAt(target.position, Vector3.up);
        public void LookAt(Transform target, Vector3 worldUp) => LookAt(target.position, worldUp);
        public void LookAt(Vector3 worldPosition) => LookAt(worldPosition, Vector3.up);
        public void LookAt(Vector3 worldPosition, Vector3 worldUp)
        {
            Vector3 dir = worldPosition - position;
            if (dir != Vector3.zero) rotation = Quaternion.LookRotation(dir, worldUp);
        }
    }

    public partial class RectTransform : Transform { }
}
