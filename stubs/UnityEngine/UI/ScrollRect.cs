// Stand-in for UnityEngine.UI.ScrollRect (Unity UI package, not available here): the normalized positions are real rect maths
// between content and viewport, drags and scrolls sent from code move the content; no inertia or elasticity runs.
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public partial class ScrollRect : UIBehaviour, IBeginDragHandler, IEndDragHandler, IDragHandler, IScrollHandler
    {
        public enum MovementType { Elastic, Clamped }

        [SerializeField] RectTransform m_Content;
        [SerializeField] bool m_Horizontal = true;
        [SerializeField] bool m_Vertical = true;
        [SerializeField] MovementType m_MovementType = MovementType.Elastic;
        [SerializeField] float m_ScrollSensitivity = 1f;
        [SerializeField] RectTransform m_Viewport;

        bool m_Dragging;

        /// <summary>
        /// The stub has no onValueChanged event and no scrollbars, unlike Unity's ScrollRect, so
        /// content moves are not reported to listeners.
        /// </summary>
        public RectTransform content => m_Content;
        public RectTransform viewport => m_Viewport;

        protected RectTransform viewRect => m_Viewport != null ? m_Viewport : transform as RectTransform;

        // The content's rect as seen in the viewport's local space.
        Rect ContentBounds()
        {
            var corners = new Vector3[4];
            m_Content.GetWorldCorners(corners);
            Vector2 min = new Vector2(float.MaxValue, float.MaxValue), max = new Vector2(float.MinValue, float.MinValue);
            foreach (Vector3 c in corners)
            {
                Vector3 p = viewRect.InverseTransformPoint(c);
                min = Vector2.Min(min, new Vector2(p.x, p.y));
                max = Vector2.Max(max, new Vector2(p.x, p.y));
            }
            return Rect.MinMaxRect(min.x, min.y, max.x, max.y);
        }

        float GetNormalized(int axis)
        {
            if (m_Content == null || viewRect == null) return 0f;
            Rect c = ContentBounds(), v = viewRect.rect;
            if (c.size[axis] <= v.size[axis]) return v.min[axis] > c.min[axis] ? 1f : 0f;
            return (v.min[axis] - c.min[axis]) / (c.size[axis] - v.size[axis]);
        }

        protected virtual void SetNormalizedPosition(float value, int axis)
        {
            if (m_Content == null || viewRect == null) return;
            Rect c = ContentBounds(), v = viewRect.rect;
            float hidden = c.size[axis] - v.size[axis];
            float contentMin = v.min[axis] - value * hidden;
            float offset = contentMin - c.min[axis];
            if (Mathf.Abs(offset) <= 0.01f) return;
            Vector3 local = m_Content.localPosition;
            local[axis] += offset;
            m_Content.localPosition = local;
        }

        /// <summary>
        /// Read-only in this stub; Unity's ScrollRect also lets code set the horizontal position.
        /// </summary>
        public float horizontalNormalizedPosition => GetNormalized(0);
        public float verticalNormalizedPosition { get => GetNormalized(1); set => SetNormalizedPosition(value, 1); }
        public Vector2 normalizedPosition => new Vector2(horizontalNormalizedPosition, verticalNormalizedPosition);

        // Moves the content by the delta on the scrolling axes, kept inside the viewport when clamped.
        protected virtual void SetContentAnchoredPosition(Vector2 position)
        {
            // Clamping happens inside this method in the stub, so a subclass calling it is clamped
            // too; Unity clamps in its drag, scroll and update paths before calling it.
            if (!m_Horizontal) position.x = m_Content.anchoredPosition.x;
            if (!m_Vertical) position.y = m_Content.anchoredPosition.y;
            if (position == m_Content.anchoredPosition) return;
            m_Content.anchoredPosition = position;
            if (m_MovementType == MovementType.Clamped) ClampContent();
        }

        void ClampContent()
        {
            Vector2 n = normalizedPosition;
            if (m_Horizontal && (n.x < 0f || n.x > 1f)) SetNormalizedPosition(Mathf.Clamp01(n.x), 0);
            if (m_Vertical && (n.y < 0f || n.y > 1f)) SetNormalizedPosition(Mathf.Clamp01(n.y), 1);
        }

        public virtual void OnBeginDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left || !IsActive()) return;
            m_Dragging = true;
        }

        public virtual void OnDrag(PointerEventData eventData)
        {
            if (!m_Dragging || eventData.button != PointerEventData.InputButton.Left || !IsActive() || m_Content == null) return;
            SetContentAnchoredPosition(m_Content.anchoredPosition + eventData.delta);
        }

        public virtual void OnEndDrag(PointerEventData eventData)
        {
            if (eventData.button != PointerEventData.InputButton.Left) return;
            m_Dragging = false;
        }

        public virtual void OnScroll(PointerEventData data)
        {
            if (!IsActive() || m_Content == null) return;
            Vector2 delta = data.scrollDelta;
            delta.y *= -1;
            if (m_Vertical && !m_Horizontal)
            {
                if (Mathf.Abs(delta.x) > Mathf.Abs(delta.y)) delta.y = delta.x;
                delta.x = 0;
            }
            if (m_Horizontal && !m_Vertical)
            {
                if (Mathf.Abs(delta.y) > Mathf.Abs(delta.x)) delta.x = delta.y;
                delta.y = 0;
            }
            SetContentAnchoredPosition(m_Content.anchoredPosition + delta * m_ScrollSensitivity);
        }

        protected override void OnDisable()
        {
            m_Dragging = false;
            base.OnDisable();
        }
    }
}
