// Stand-in for Obi Rope's ObiCurve (Bezier path of a rope; Obi physics package, not available here): holds its control points and measures its length.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Obi
{
    public partial class ObiCurve : MonoBehaviour
    {
        [Serializable]
        public partial struct ControlPoint
        {
            public enum BezierCPMode { Aligned, Mirrored, Free }

            public Vector3 position;
            public Vector3 normal;
            public Vector3 inTangent;
            public Vector3 outTangent;
            public BezierCPMode tangentMode;

            public ControlPoint(Vector3 position, Vector3 normal)
                : this(position, normal, Vector3.left * 0.33f, Vector3.right * 0.33f, BezierCPMode.Aligned) { }

            public ControlPoint(Vector3 position, Vector3 normal, Vector3 inTangent, Vector3 outTangent, BezierCPMode tangentMode)
            {
                this.position = position;
                this.normal = normal;
                this.inTangent = inTangent;
                this.outTangent = outTangent;
                this.tangentMode = tangentMode;
            }

            // Tangents are stored relative to the point; these give the handles' positions.
            public Vector3 GetInTangent() => position + inTangent;
            public Vector3 GetOutTangent() => position + outTangent;
        }

        const int samplesPerSpan = 32;

        public bool closed;
        // A new curve is a straight metre, as the package's default.
        public List<ControlPoint> controlPoints = new List<ControlPoint>
        {
            new ControlPoint(Vector3.left, Vector3.up),
            new ControlPoint(Vector3.zero, Vector3.up),
        };
        [SerializeField] float totalSplineLenght;
        [SerializeField] List<float> arcLengthTable = new List<float>();

        public float Length => totalSplineLenght;
        public bool Closed => closed;

        public int GetNumSpans()
        {
            if (controlPoints == null || controlPoints.Count < 2) return 0;
            return closed ? controlPoints.Count : controlPoints.Count - 1;
        }

        // World-space length of the curve, measured along a dense polyline. acc and maxevals tune
        // the package's adaptive integration; the fixed sampling here does not need them.
        public float RecalculateSplineLenght(float acc, int maxevals)
        {
            totalSplineLenght = 0f;
            arcLengthTable.Clear();
            arcLengthTable.Add(0f);
            int samples = GetNumSpans() * samplesPerSpan;
            if (samples == 0) return 0f;
            Vector3 last = transform.TransformPoint(GetPositionAt(0f));
            for (int i = 1; i <= samples; i++)
            {
                Vector3 p = transform.TransformPoint(GetPositionAt(i / (float)samples));
                totalSplineLenght += Vector3.Distance(last, p);
                arcLengthTable.Add(totalSplineLenght);
                last = p;
            }
            return totalSplineLenght;
        }

        // Curve parameter (0..1) at a world-space length from the start, from the last measurement.
        public float GetMuAtLenght(float length)
        {
            if (length <= 0f || arcLengthTable.Count < 2) return 0f;
            if (length >= totalSplineLenght) return 1f;
            int i = 1;
            while (i < arcLengthTable.Count - 1 && arcLengthTable[i] < length) i++;
            float a = arcLengthTable[i - 1], b = arcLengthTable[i];
            float s = b > a ? (length - a) / (b - a) : 0f;
            return (i - 1 + s) / (arcLengthTable.Count - 1);
        }

        // Local-space point at parameter mu (0..1), each span taking an equal share of mu.
        public Vector3 GetPositionAt(float mu)
        {
            int spans = GetNumSpans();
            if (spans == 0) return controlPoints != null && controlPoints.Count > 0 ? controlPoints[0].position : Vector3.zero;
            float t = Mathf.Clamp01(mu) * spans;
            int i = Mathf.Min((int)t, spans - 1);
            t -= i;
            ControlPoint a = controlPoints[i], b = controlPoints[(i + 1) % controlPoints.Count];
            float u = 1f - t;
            return u * u * u * a.position + 3f * u * u * t * a.GetOutTangent() + 3f * u * t * t * b.GetInTangent() + t * t * t * b.position;
        }
    }
}
