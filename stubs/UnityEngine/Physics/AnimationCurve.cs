// Stand-in for UnityEngine.AnimationCurve, Keyframe and WrapMode (Unity engine, not available here): real Hermite evaluation between keys.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public enum WrapMode { Default = 0, Once = 1, Clamp = 1, Loop = 2, PingPong = 4, ClampForever = 8 }

    [Serializable]
    public partial struct Keyframe
    {
        [SerializeField] float m_Time;
        [SerializeField] float m_Value;
        [SerializeField] float m_InSlope;
        [SerializeField] float m_OutSlope;
        // Set for keys added by AddKey(time, value): their tangents follow their neighbours.
        internal bool autoTangents;

        public Keyframe(float time, float value) : this(time, value, 0f, 0f) { }
        public Keyframe(float time, float value, float inTangent, float outTangent)
        {
            m_Time = time; m_Value = value; m_InSlope = inTangent; m_OutSlope = outTangent; autoTangents = false;
        }

        public float time { get => m_Time; set => m_Time = value; }
        public float value { get => m_Value; set => m_Value = value; }
        public float inTangent { get => m_InSlope; set => m_InSlope = value; }
        public float outTangent { get => m_OutSlope; set => m_OutSlope = value; }
    }

    [Serializable]
    public partial class AnimationCurve
    {
        [SerializeField] List<Keyframe> m_Curve = new List<Keyframe>();
        /// <summary>
        /// Both wrap modes stay ClampForever because this stub has no preWrapMode or postWrapMode,
        /// which Unity's AnimationCurve does have. Nothing here changes them, so Evaluate clamps
        /// outside the keys.
        /// </summary>
        [SerializeField] WrapMode m_PreInfinity = WrapMode.ClampForever;
        [SerializeField] WrapMode m_PostInfinity = WrapMode.ClampForever;

        public AnimationCurve() { }
        public AnimationCurve(params Keyframe[] keys) { this.keys = keys; }

        public Keyframe[] keys
        {
            get => m_Curve.ToArray();
            set
            {
                m_Curve = new List<Keyframe>(value ?? new Keyframe[0]);
                m_Curve.Sort((a, b) => a.time.CompareTo(b.time));
            }
        }
        public int length => m_Curve.Count;
        public Keyframe this[int index] => m_Curve[index];

        // Smooth tangents are worked out for the new key from its neighbours.
        public int AddKey(float time, float value)
        {
            int index = AddKey(new Keyframe(time, value) { autoTangents = true });
            if (index >= 0) SmoothAround(index);
            return index;
        }
        public int AddKey(Keyframe key)
        {
            int index = 0;
            while (index < m_Curve.Count && m_Curve[index].time < key.time) index++;
            if (index < m_Curve.Count && m_Curve[index].time == key.time) return -1;
            m_Curve.Insert(index, key);
            return index;
        }

        void SmoothAround(int index)
        {
            for (int i = Math.Max(0, index - 1); i <= Math.Min(m_Curve.Count - 1, index + 1); i++)
            {
                Keyframe k = m_Curve[i];
                if (!k.autoTangents) continue;
                float slope = SmoothSlope(i);
                k.inTangent = slope; k.outTangent = slope;
                m_Curve[i] = k;
            }
        }
        // The mean of the slopes to the neighbouring keys; an end key takes the slope to its one neighbour.
        float SmoothSlope(int i)
        {
            bool hasPrev = i > 0, hasNext = i < m_Curve.Count - 1;
            float prev = hasPrev ? Slope(m_Curve[i - 1], m_Curve[i]) : 0f;
            float next = hasNext ? Slope(m_Curve[i], m_Curve[i + 1]) : 0f;
            if (hasPrev && hasNext) return (prev + next) * 0.5f;
            return hasPrev ? prev : next;
        }
        static float Slope(Keyframe a, Keyframe b) => b.time - a.time != 0f ? (b.value - a.value) / (b.time - a.time) : 0f;

        public float Evaluate(float time)
        {
            int count = m_Curve.Count;
            if (count == 0) return 0f;
            Keyframe first = m_Curve[0], last = m_Curve[count - 1];
            if (count == 1) return first.value;
            float span = last.time - first.time;
            if (time < first.time) time = Wrap(time, first.time, span, m_PreInfinity);
            else if (time > last.time) time = Wrap(time, first.time, span, m_PostInfinity);
            if (time <= first.time) return first.value;
            if (time >= last.time) return last.value;

            int lo = 0, hi = count - 1;
            while (hi - lo > 1)
            {
                int mid = (lo + hi) / 2;
                if (m_Curve[mid].time <= time) lo = mid; else hi = mid;
            }
            return Hermite(m_Curve[lo], m_Curve[hi], time);
        }

        static float Wrap(float time, float start, float span, WrapMode mode)
        {
            if (span <= 0f) return start;
            if (mode == WrapMode.Loop) return start + Mathf.Repeat(time - start, span);
            if (mode == WrapMode.PingPong) return start + Mathf.PingPong(time - start, span);
            return time;
        }

        static float Hermite(Keyframe a, Keyframe b, float time)
        {
            if (float.IsInfinity(a.outTangent) || float.IsInfinity(b.inTangent)) return a.value;
            float dt = b.time - a.time;
            float s = (time - a.time) / dt, s2 = s * s, s3 = s2 * s;
            float m0 = a.outTangent * dt, m1 = b.inTangent * dt;
            return (2f * s3 - 3f * s2 + 1f) * a.value + (s3 - 2f * s2 + s) * m0 + (-2f * s3 + 3f * s2) * b.value + (s3 - s2) * m1;
        }
    }
}
