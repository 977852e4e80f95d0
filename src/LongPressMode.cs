namespace EmuVR.InputManager
{
    public enum LongPressMode
    {
        Begin,              // true on the frame the button goes down
        StartTimer,         // starts the hold timer now, with the seconds given
        BeginAndStartTimer, // Begin, and starts the timer when it is true
        Triggered,          // true once when the button has been held for the timer's seconds
        Canceled            // true when the button is let go before the timer triggered (a short press)
    }
}
