using EmuVR.InputManager;
using UnityEngine;
using UnityEngine.EventSystems;

// UI input from the VR hand pointer. The event camera is moved onto the pointing hand each frame and
// the UI is raycast through its centre; the hand's select button presses and clicks what it hits.
public class VRInputModule : PointerInputModule
{
    const int PointerId = -10;

    // The UI object under the pointer, null when none.
    public static GameObject Selected;

    // The camera the world-space canvases use for events.
    public Camera eventCamera;

    Button pressedWith;
    bool pressed;

    public override bool ShouldActivateModule()
    {
        return base.ShouldActivateModule() && PlayerVRSetup.VREnabled;
    }

    public override void DeactivateModule()
    {
        Selected = null;
        pressed = false;
        base.DeactivateModule();
    }

    public override void Process()
    {
        PointerEventData data;
        GetPointerData(PointerId, out data, true);

        HandPointer hand = HandPointer.PointingHand;
        if (hand == null || eventCamera == null)
        {
            if (pressed)
                Release(data, null);
            HandlePointerExitAndEnter(data, null);
            Selected = null;
            return;
        }

        eventCamera.transform.position = hand.transform.position;
        eventCamera.transform.rotation = hand.transform.rotation;

        Vector2 position = new Vector2(eventCamera.pixelWidth * 0.5f, eventCamera.pixelHeight * 0.5f);
        data.Reset();
        data.delta = position - data.position;
        data.position = position;
        data.button = PointerEventData.InputButton.Left;
        eventSystem.RaycastAll(data, m_RaycastResultCache);
        RaycastResult first = FindFirstRaycast(m_RaycastResultCache);
        m_RaycastResultCache.Clear();
        data.pointerCurrentRaycast = first;

        Selected = first.gameObject;
        HandlePointerExitAndEnter(data, Selected);

        Button select = hand.handType == HandType.Left ? Button.LeftSelect : Button.RightSelect;
        if (pressed && (select != pressedWith || !InputManager.GetButton(pressedWith)))
            Release(data, Selected);
        if (!pressed && InputManager.GetButtonDown(select))
        {
            pressedWith = select;
            Press(data, Selected);
        }
    }

    void Press(PointerEventData data, GameObject target)
    {
        pressed = true;
        data.eligibleForClick = true;
        data.pressPosition = data.position;
        data.pointerPressRaycast = data.pointerCurrentRaycast;

        // Pressing another selectable control takes the selection from the current one; pressing
        // something that cannot be selected (such as a key of the VR keyboard) keeps it.
        GameObject selectHandler = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
        if (selectHandler != null && selectHandler != eventSystem.currentSelectedGameObject)
            eventSystem.SetSelectedGameObject(null, data);

        GameObject pressHandler = ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
        if (pressHandler == null)
            pressHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        data.pointerPress = pressHandler;
        data.rawPointerPress = target;
        data.clickTime = Time.unscaledTime;
        data.clickCount = 1;
    }

    void Release(PointerEventData data, GameObject target)
    {
        pressed = false;
        ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerUpHandler);
        GameObject clickHandler = ExecuteEvents.GetEventHandler<IPointerClickHandler>(target);
        if (data.pointerPress != null && data.pointerPress == clickHandler && data.eligibleForClick)
            ExecuteEvents.Execute(data.pointerPress, data, ExecuteEvents.pointerClickHandler);
        data.eligibleForClick = false;
        data.pointerPress = null;
        data.rawPointerPress = null;
    }
}
