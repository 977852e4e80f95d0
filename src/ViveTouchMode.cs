namespace EmuVR.InputManager
{
    // How a Vive wand's touchpad works as a stick (stored as an int in settings.ini, 0 = PressAndTouch).
    // PressAndTouch: a press starts it and it follows the finger until the pad is let go.
    // Press: only while the pad is pressed (as four buttons). Touch: whenever the pad is touched.
    public enum ViveTouchMode
    {
        PressAndTouch,
        Press,
        Touch
    }
}
