// Sent with SendMessage("OnGestureMessage", message) to the object a hand gesture acts on. The receiver
// that takes the action validates it; success stays false when no receiver takes it.
public class FingerGestureMessage
{
    public GestureActionType actionType;
    // Direction of the gesture: true for on/open/up, false for off/close/down.
    public bool forward;
    public bool success;

    public FingerGestureMessage(GestureActionType actionType, bool forward)
    {
        this.actionType = actionType;
        this.forward = forward;
    }

    public bool Validate(GestureActionType type)
    {
        if (type != actionType)
            return false;
        success = true;
        return true;
    }

    public void Fail()
    {
        success = false;
    }
}
