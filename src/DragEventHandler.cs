using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

// Tells when the pointer lets go of a control: at the end of a drag, or on a click without a drag.
public class DragEventHandler : MonoBehaviour, IBeginDragHandler, IEndDragHandler, IPointerUpHandler
{
    public UnityEvent onDragEnded = new UnityEvent();

    bool dragging;

    public void OnBeginDrag(PointerEventData eventData)
    {
        dragging = true;
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        dragging = false;
        onDragEnded.Invoke();
    }

    // The pointer-up of a drag comes before its end-drag, which reports it instead.
    public void OnPointerUp(PointerEventData eventData)
    {
        if (!dragging)
        {
            onDragEnded.Invoke();
        }
    }
}
