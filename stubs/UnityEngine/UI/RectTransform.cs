// Stand-in for UnityEngine.RectTransform's members (Unity engine, not available here): anchors, pivot, size and the rect maths,
// with anchoredPosition kept in the transform's localPosition; no layout runs.
using System.Collections.Generic;

namespace UnityEngine
{
    public partial class RectTransform
    {
        public enum Edge { Left = 0, Right = 1, Top = 2, Bottom = 3 }
        public enum Axis { Horizontal = 0, Vertical = 1 }

        [SerializeField] Vector2 m_AnchorMin = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_AnchorMax = new Vector2(0.5f, 0.5f);
        [SerializeField] Vector2 m_SizeDelta = new Vector2(100f, 100f);
        [SerializeField] Vector2 m_Pivot = new Vector2(0.5f, 0.5f);

        Rect ParentRect => parent is RectTransform p ? p.rect : Rect.zero;

        // Where the anchors put this rect's pivot inside the parent, in the parent's local space.
        Vector2 AnchorReference
        {
            get
            {
                Rect pr = ParentRect;
                return new Vector2(pr.x + pr.width * Mathf.Lerp(m_AnchorMin.x, m_AnchorMax.x, m_Pivot.x),
                                   pr.y + pr.height * Mathf.Lerp(m_AnchorMin.y, m_AnchorMax.y, m_Pivot.y));
            }
        }

        public Rect rect
        {
            get
            {
                Rect pr = ParentRect;
                float w = pr.width * (m_AnchorMax.x - m_AnchorMin.x) + m_SizeDelta.x;
                float h = pr.height * (m_AnchorMax.y - m_AnchorMin.y) + m_SizeDelta.y;
                return new Rect(-m_Pivot.x * w, -m_Pivot.y * h, w, h);
            }
        }

        public Vector2 anchoredPosition
        {
            get { Vector2 a = AnchorReference; Vector3 p = localPosition; return new Vector2(p.x - a.x, p.y - a.y); }
            set { Vector2 a = AnchorReference; localPosition = new Vector3(a.x + value.x, a.y + value.y, localPosition.z); }
        }

        public Vector3 anchoredPosition3D
        {
            get { Vector2 a = anchoredPosition; return new Vector3(a.x, a.y, localPosition.z); }
            set { anchoredPosition = new Vector2(value.x, value.y); Vector3 p = localPosition; localPosition = new Vector3(p.x, p.y, value.z); }
        }

        public Vector2 anchorMin { get => m_AnchorMin; set => ChangeRect(() => m_AnchorMin = value); }
        public Vector2 anchorMax { get => m_AnchorMax; set => ChangeRect(() => m_AnchorMax = value); }
        public Vector2 sizeDelta { get => m_SizeDelta; set => ChangeRect(() => m_SizeDelta = value); }
        public Vector2 pivot { get => m_Pivot; set => ChangeRect(() => m_Pivot = value); }

        public Vector2 offsetMin
        {
            get => anchoredPosition - Vector2.Scale(m_SizeDelta, m_Pivot);
            set
            {
                Vector2 offset = value - offsetMin;
                Vector2 pos = anchoredPosition + Vector2.Scale(offset, Vector2.one - m_Pivot);
                sizeDelta = m_SizeDelta - offset;
                anchoredPosition = pos;
            }
        }

        public Vector2 offsetMax
        {
            get => anchoredPosition + Vector2.Scale(m_SizeDelta, Vector2.one - m_Pivot);
            set
            {
                Vector2 offset = value - offsetMax;
                Vector2 pos = anchoredPosition + Vector2.Scale(offset, m_Pivot);
                sizeDelta = m_SizeDelta + offset;
                anchoredPosition = pos;
            }
        }

        // Anchors, pivot and size change the rect, while this rect and every rect under it keep their anchored positions.
        void ChangeRect(System.Action change)
        {
            var kept = new List<(RectTransform, Vector2)>();
            Collect(this, kept);
            change();
            foreach (var (rt, pos) in kept) rt.anchoredPosition = pos;
        }
        static void Collect(RectTransform rt, List<(RectTransform, Vector2)> kept)
        {
            kept.Add((rt, rt.anchoredPosition));
            foreach (Transform child in rt.children)
                if (child is RectTransform c) Collect(c, kept);
        }

        public void GetLocalCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetLocalCorners with an array that is null or has less than 4 elements."); return; }
            Rect r = rect;
            fourCornersArray[0] = new Vector3(r.xMin, r.yMin, 0f);
            fourCornersArray[1] = new Vector3(r.xMin, r.yMax, 0f);
            fourCornersArray[2] = new Vector3(r.xMax, r.yMax, 0f);
            fourCornersArray[3] = new Vector3(r.xMax, r.yMin, 0f);
        }

        public void GetWorldCorners(Vector3[] fourCornersArray)
        {
            if (fourCornersArray == null || fourCornersArray.Length < 4) { Debug.LogError("Calling GetWorldCorners with an array that is null or has less than 4 elements."); return; }
            GetLocalCorners(fourCornersArray);
            for (int i = 0; i < 4; i++) fourCornersArray[i] = TransformPoint(fourCornersArray[i]);
        }

        public void SetSizeWithCurrentAnchors(Axis axis, float size)
        {
            int i = (int)axis;
            Vector2 s = m_SizeDelta;
            s[i] = size - ParentRect.size[i] * (m_AnchorMax[i] - m_AnchorMin[i]);
            sizeDelta = s;
        }

        public void SetInsetAndSizeFromParentEdge(Edge edge, float inset, float size)
        {
            int axis = edge == Edge.Top || edge == Edge.Bottom ? 1 : 0;
            bool end = edge == Edge.Top || edge == Edge.Right;
            Vector2 min = m_AnchorMin, max = m_AnchorMax, s = m_SizeDelta;
            min[axis] = max[axis] = end ? 1f : 0f;
            s[axis] = size;
            anchorMin = min; anchorMax = max; sizeDelta = s;
            Vector2 pos = anchoredPosition;
            pos[axis] = end ? -inset - size * (1f - m_Pivot[axis]) : inset + size * m_Pivot[axis];
            anchoredPosition = pos;
        }

        public void ForceUpdateRectTransforms() { }
    }
}
