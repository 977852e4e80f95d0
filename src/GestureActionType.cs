/// <summary>
/// Actions a FingerGestureMessage asks of the thing a finger touches.
/// </summary>
public enum GestureActionType
{
    TogglePower,
    PowerOn,
    PowerOff,
    Reset,
    ToggleOpen,
    Open,
    Close,
    Remove,
    Insert,
    VolumeUp,
    VolumeDown
}
