// Stand-in for the Unity UI package's UI raycasts (EventSystem.RaycastAll, as its GraphicRaycasters do) and StandaloneInputModule (not available here):
// the Graphics under the pointer are found by their rects, and the mouse's module delivers enter, exit, down, up, click, drag and scroll.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.EventSystems
{
    public partial class EventSystem
    {
        // The raycast targets on enabled canvases that the pointer is on, nearest first: a screen-space
        // canvas through the pointer's position, a world-space one through its event camera's ray
        // (Camera.main when none is set); at the same distance the one drawn later (lower in the
        // hierarchy) comes first.
        public void RaycastAll(PointerEventData eventData, List<RaycastResult> raycastResults)
        {
            raycastResults.Clear();
            var hits = new List<(GameObject target, float distance, int order)>();
            int order = 0;
            foreach (Canvas canvas in FindObjectsOfType<Canvas>())
                if (canvas.transform.parent == null || canvas.transform.parent.GetComponentInParent<Canvas>() == null)
                    Collect(canvas, canvas.transform, eventData.position, hits, ref order);
            raycastResults.AddRange(hits.OrderBy(h => h.distance).ThenByDescending(h => h.order).Select(h => new RaycastResult(h.target)));
        }

        static void Collect(Canvas root, Transform t, Vector2 pointer, List<(GameObject, float, int)> hits, ref int order)
        {
            Canvas canvas = t.GetComponent<Canvas>();
            if (!t.gameObject.activeInHierarchy || canvas && !canvas.enabled) return;
            order++;
            var graphic = t.GetComponent<UI.Graphic>();
            if (graphic && graphic.enabled && graphic.raycastTarget && t is RectTransform rect && Hit(root, rect, pointer, out float distance))
                hits.Add((t.gameObject, distance, order));
            foreach (Transform child in t) Collect(root, child, pointer, hits, ref order);
        }

        static bool Hit(Canvas root, RectTransform rect, Vector2 pointer, out float distance)
        {
            distance = 0f;
            if (root.renderMode == RenderMode.ScreenSpaceOverlay)
            {
                // The canvas fills the screen, centred on it, one unit to a pixel.
                Vector3 onCanvas = new Vector3(pointer.x - Screen.width * 0.5f, pointer.y - Screen.height * 0.5f, 0f);
                return rect.rect.Contains(rect.InverseTransformPoint(root.transform.TransformPoint(onCanvas)));
            }
            Camera camera = root.worldCamera ? root.worldCamera : Camera.main;
            if (!camera) return false;
            var (origin, direction) = camera.PixelRay(pointer);
            // A graphic seen from behind is left out.
            float facing = Vector3.Dot(direction, rect.forward);
            if (facing <= 0f) return false;
            distance = Vector3.Dot(rect.position - origin, rect.forward) / facing;
            return distance >= 0f && rect.rect.Contains(rect.InverseTransformPoint(origin + direction * distance));
        }
    }

    // The desktop mouse (left button) as a pointer.
    public partial class StandaloneInputModule : PointerInputModule
    {
        const int MouseId = -1;
        const float DragThreshold = 10f;
        Vector2 lastMouse;

        // Takes over from another module when the mouse moves or its button goes down.
        public override bool ShouldActivateModule()
        {
            Vector2 mouse = Input.mousePosition;
            bool moved = mouse != lastMouse;
            lastMouse = mouse;
            return base.ShouldActivateModule() && (moved || Input.GetMouseButtonDown(0));
        }

        public override void Process()
        {
            bool created = GetPointerData(MouseId, out PointerEventData data, true);
            data.Reset();
            Vector2 position = Input.mousePosition;
            data.delta = created ? Vector2.zero : position - data.position;
            data.position = position;
            // The wheel's axis moves 0.1 a notch; the event counts notches.
            data.scrollDelta = new Vector2(0f, Input.GetAxis("Mouse ScrollWheel") * 10f);
            data.button = PointerEventData.InputButton.Left;
            eventSystem.RaycastAll(data, m_RaycastResultCache);
            data.pointerCurrentRaycast = FindFirstRaycast(m_RaycastResultCache);
            m_RaycastResultCache.Clear();
            GameObject over = data.pointerCurrentRaycast.gameObject;

            if (Input.GetMouseButtonDown(0)) Press(data, over);
            if (Input.GetMouseButtonUp(0)) Release(data, over);
            HandlePointerExitAndEnter(data, over);
            Drag(data);
            if (data.scrollDelta != Vector2.zero)
                ExecuteEvents.ExecuteHierarchy(ExecuteEvents.GetEventHandler<IScrollHandler>(over), data, ExecuteEvents.scrollHandler);
        }

        // Pressing away from the selected object deselects it; the press goes to the first object up
        // the hierarchy that takes it, and the drag (if any) to the first that takes drags.
        void Press(PointerEventData data, GameObject over)
        {
            data.eligibleForClick = true;
            data.delta = Vector2.zero;
            data.dragging = false;
            data.pressPosition = data.position;
            data.pointerPressRaycast = data.pointerCurrentRaycast;
            if (ExecuteEvents.GetEventHandler<ISelectHandler>(over) != eventSystem.currentSelectedGameObject)
                eventSystem.SetSelectedGameObject(null, data);
            data.pointerPress = ExecuteEvents.ExecuteHierarchy(over, data, ExecuteEvents.pointerDownHandler) ?? ExecuteEvents.GetEventHandler<IPointerClickHandler>(over);
            data.rawPointerPress = over;
            data.clickTime = Time.unscaledTime;
            data.clickCount = 1;
            data.pointerDrag = ExecuteEvents.GetEventHandler<IDragHandler>(over);
        }

        // Letting go clicks the pressed object if the pointer is still on it, and ends a drag.
        void Release(PointerEventData data, GameObject over)
        {
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
            if (data.eligibleForClick && data.pointerPress != null && data.pointerPress == ExecuteEvents.GetEventHandler<IPointerClickHandler>(over))
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
            if (data.pointerDrag != null && data.dragging) ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.endDragHandler);
            data.eligibleForClick = data.dragging = false;
            data.pointerPress = data.rawPointerPress = data.pointerDrag = null;
        }

        // A drag begins once the pointer is DragThreshold pixels from where it was pressed; then a
        // pressed object that does not take the drag is let go without a click.
        void Drag(PointerEventData data)
        {
            if (data.pointerDrag == null || data.delta == Vector2.zero) return;
            if (!data.dragging && (data.position - data.pressPosition).sqrMagnitude >= DragThreshold * DragThreshold)
            {
                ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.beginDragHandler);
                data.dragging = true;
            }
            if (!data.dragging) return;
            if (data.pointerPress != data.pointerDrag)
            {
                ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
                data.eligibleForClick = false;
                data.pointerPress = data.rawPointerPress = null;
            }
            ExecuteEvents.Execute(data.pointerDrag, data, ExecuteEvents.dragHandler);
        }
    }
}
