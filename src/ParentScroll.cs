/*
 * Lets drags and scroll-wheel input over child UI elements move an enclosing ScrollRect. Placed on
 * a container, Start gives each direct child a forwarding copy of itself and then removes itself.
 * Each forwarder passes begin-drag, drag, end-drag and scroll events straight to that ScrollRect.
 */
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

public class ParentScroll : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IScrollHandler
{
    [SerializeField]
    private bool forceChild;
    private bool isContainer = true;
    private ScrollRect scroll;

    public void Start()
    {
        // Forwarders added by a container have isContainer and forceChild both false, so they
        // return here and keep the ScrollRect they were given. With forceChild set, the component
        // finds the parent ScrollRect and stays on its own object as a forwarder.
        if (!isContainer && !forceChild) { return; }
        scroll = transform.GetComponentInParent<ScrollRect>();

        if (scroll == null || forceChild)
        {
            return;
        }

        foreach (Transform child in transform)
        {
            ParentScroll childScroll = child.gameObject.AddComponent<ParentScroll>();
            childScroll.scroll = scroll;
            childScroll.isContainer = false;
        }

        Destroy(this);
    }

    public void OnBeginDrag(PointerEventData eventData)
    {
        scroll?.OnBeginDrag(eventData);
    }

    public void OnDrag(PointerEventData eventData)
    {
        scroll?.OnDrag(eventData);
    }

    public void OnEndDrag(PointerEventData eventData)
    {
        scroll?.OnEndDrag(eventData);
    }

    public void OnScroll(PointerEventData data)
    {
        scroll?.OnScroll(data);
    }
}
