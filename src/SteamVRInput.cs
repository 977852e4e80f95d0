/*
 * Every public member calls Refresh first, which does its work only on the first call of each
 * frame. That work has three parts: it looks up the left and right controllers by role, reads
 * their controller type, and samples every TouchButton and Button into the held arrays after
 * copying the old values into the prev arrays. Get reads the held state; GetDown and GetUp compare
 * held with prev. The prev values come from the last frame in which any member was called, which
 * need not be the frame just before. Touch, axis and pad reads go straight to the SteamVR device
 * of the hand.
 */
using UnityEngine;
using Valve.VR;

// Controller input under SteamVR (1.x controller API). Touch-style controllers (sticks, A/B/X/Y) are
// read through TouchButton, Vive wands (touchpads) through Button. With no runtime or no controllers
// nothing reads as pressed and all axes are zero.
public static class SteamVRInput
{
    /// <summary>
    /// Refresh casts every value from 0 to the member count into this enum and indexes touchHeld
    /// and touchPrev by it, so the members must stay numbered 0 to n-1 without gaps. A member with
    /// no case in ReadTouchButton always reads false.
    /// </summary>
    public enum TouchButton
    {
        A, B, X, Y,
        LTrigger, RTrigger,
        LGrip, RGrip,
        LHandTrigger, RHandTrigger,
        LThumbstick, RThumbstick,
        LThumbstickDown, RThumbstickDown,
        LMenu, RMenu,
        LSystem, RSystem,
        LDpadUp, LDpadDown, LDpadLeft, LDpadRight,
        RDpadUp, RDpadDown, RDpadLeft, RDpadRight
    }

    /// <summary>
    /// Indexed into buttonHeld and buttonPrev in the same way as TouchButton. Here the pad
    /// directions come from PadDirection, which needs a pad click, instead of stick tilt.
    /// </summary>
    public enum Button
    {
        A, B, X, Y,
        LTrigger, RTrigger,
        LGrip, RGrip,
        LHandTrigger, RHandTrigger,
        LThumbstick, RThumbstick,
        LMenu, RMenu,
        LSystem, RSystem,
        LPadUp, LPadDown, LPadLeft, LPadRight,
        RPadUp, RPadDown, RPadLeft, RPadRight
    }

    /// <summary>
    /// Only Trigger and Grip use the hand passed to GetAxis.
    /// </summary>
    public enum TouchAxis
    {
        Trigger, Grip,
        LTrigger, RTrigger,
        LGrip, RGrip
    }

    /// <summary>
    /// A stick axis must pass half its travel to count as a direction. For example, y = 0.6 gives
    /// LDpadUp, and y = 0.4 gives nothing.
    /// </summary>
    const float DirectionThreshold = 0.5f;
    /// <summary>
    /// PadDirection ignores a click within this radius of the pad centre. For example, (0.1, 0.1)
    /// has a magnitude of about 0.14, which gives -1.
    /// </summary>
    const float PadCenter = 0.2f;
    /// <summary>
    /// The analog grip must exceed this for LHandTrigger and RHandTrigger to read as held, so 0.6
    /// counts and 0.5 does not.
    /// </summary>
    const float HandTriggerThreshold = 0.55f;

    /// <summary>
    /// The state arrays below are sized from these counts, so every enum value cast to int is a
    /// valid index.
    /// </summary>
    static readonly int touchButtonCount = System.Enum.GetValues(typeof(TouchButton)).Length;
    static readonly int buttonCount = System.Enum.GetValues(typeof(Button)).Length;
    static readonly bool[] touchHeld = new bool[touchButtonCount];
    static readonly bool[] touchPrev = new bool[touchButtonCount];
    static readonly bool[] buttonHeld = new bool[buttonCount];
    static readonly bool[] buttonPrev = new bool[buttonCount];
    /// <summary>
    /// Index 0 is the left hand and 1 the right, as Refresh writes them; it is read by (int)hand.
    /// An invalid index means that hand has no controller this frame.
    /// </summary>
    static readonly uint[] deviceIndex = { OpenVR.k_unTrackedDeviceIndexInvalid, OpenVR.k_unTrackedDeviceIndexInvalid };
    /// <summary>
    /// The pad latch for each hand, set and cleared in Refresh and used by the default Vive touch
    /// mode.
    /// </summary>
    static readonly bool[] padLatched = new bool[2];
    /// <summary>
    /// Starts at -1 so that the first call always refreshes.
    /// </summary>
    static int lastFrame = -1;
    /// <summary>
    /// Empty when no controller type could be read this frame.
    /// </summary>
    static string controllerType = "";
    /// <summary>
    /// The type the hand models were last offset for, so that HandGrabber.OffsetHands runs once per
    /// change of type.
    /// </summary>
    static string offsetControllerType = "";

    public static bool IsViveController
    {
        get
        {
            Refresh();
            return controllerType == "vive_controller";
        }
    }

    /// <summary>
    /// False outside OpenVR, with no known controller type, with Vive wands, or when the setting
    /// turns it off.
    /// </summary>
    public static bool TouchMode
    {
        get
        {
            Refresh();
            return PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && controllerType != "" && controllerType != "vive_controller" && !Settings.DisableSteamVRTouch;
        }
    }

    public static bool Get(TouchButton button)
    {
        Refresh();
        return touchHeld[(int)button];
    }

    /// <summary>
    /// True only while the button is held now and was not held at the last refresh.
    /// </summary>
    public static bool GetDown(TouchButton button)
    {
        Refresh();
        return touchHeld[(int)button] && !touchPrev[(int)button];
    }

    public static bool GetUp(TouchButton button)
    {
        Refresh();
        return !touchHeld[(int)button] && touchPrev[(int)button];
    }

    public static bool Get(Button button)
    {
        Refresh();
        return buttonHeld[(int)button];
    }

    public static bool GetDown(Button button)
    {
        Refresh();
        return buttonHeld[(int)button] && !buttonPrev[(int)button];
    }

    public static bool GetUp(Button button)
    {
        Refresh();
        return !buttonHeld[(int)button] && buttonPrev[(int)button];
    }

    // Capacitive touch; buttons without a touch sensor report their press.
    public static bool GetTouch(TouchButton button)
    {
        Refresh();
        switch (button)
        {
            // A/X and B/Y use the same two button ids on opposite hands. The same mapping is used
            // in ReadTouchButton.
            case TouchButton.A: return Touched(HandType.Right, EVRButtonId.k_EButton_A);
            case TouchButton.X: return Touched(HandType.Left, EVRButtonId.k_EButton_A);
            case TouchButton.B: return Touched(HandType.Right, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.Y: return Touched(HandType.Left, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.LTrigger: return Touched(HandType.Left, EVRButtonId.k_EButton_SteamVR_Trigger);
            case TouchButton.RTrigger: return Touched(HandType.Right, EVRButtonId.k_EButton_SteamVR_Trigger);
            case TouchButton.LGrip: return Touched(HandType.Left, EVRButtonId.k_EButton_Grip);
            case TouchButton.RGrip: return Touched(HandType.Right, EVRButtonId.k_EButton_Grip);
            case TouchButton.LThumbstick: return Touched(HandType.Left, EVRButtonId.k_EButton_SteamVR_Touchpad);
            case TouchButton.RThumbstick: return Touched(HandType.Right, EVRButtonId.k_EButton_SteamVR_Touchpad);
            // Menu, system, hand trigger and stick-direction buttons fall back to the held state
            // sampled in Refresh.
            default: return touchHeld[(int)button];
        }
    }

    // Trigger and Grip read the given hand; the L/R axes ignore it.
    public static float GetAxis(TouchAxis axis, HandType hand = HandType.Right)
    {
        Refresh();
        switch (axis)
        {
            case TouchAxis.Trigger: return TriggerValue(hand);
            case TouchAxis.Grip: return GripValue(hand);
            case TouchAxis.LTrigger: return TriggerValue(HandType.Left);
            case TouchAxis.RTrigger: return TriggerValue(HandType.Right);
            case TouchAxis.LGrip: return GripValue(HandType.Left);
            case TouchAxis.RGrip: return GripValue(HandType.Right);
        }
        // Reached only for a value cast from outside the enum.
        return 0f;
    }

    /// <summary>
    /// Gives the same value as GetAxis(TouchAxis.Trigger, hand).
    /// </summary>
    public static float GetTriggerValue(HandType hand)
    {
        Refresh();
        return TriggerValue(hand);
    }

    // The thumbstick (or touchpad) position, -1 to 1 on each axis.
    public static Vector2 GetAnalog(HandType hand)
    {
        Refresh();
        return PadAxis(hand);
    }

    // The touchpad as a stick, following Settings.ViveTouchMode.
    public static Vector2 GetViveTouchpadAxis(HandType hand)
    {
        Refresh();
        // A missing controller reads as zero in every mode.
        if (!Valid(hand))
            return Vector2.zero;
        bool active;
        // Press shows the pad only while it is clicked, and Touch while a finger rests on it. Any
        // other mode uses the latch, which shows the pad from a click until the finger is lifted.
        switch (Settings.ViveTouchMode)
        {
            case EmuVR.InputManager.ViveTouchMode.Press:
                active = Pressed(hand, EVRButtonId.k_EButton_SteamVR_Touchpad);
                break;
            case EmuVR.InputManager.ViveTouchMode.Touch:
                active = Touched(hand, EVRButtonId.k_EButton_SteamVR_Touchpad);
                break;
            default:
                active = padLatched[(int)hand];
                break;
        }
        return active ? PadAxis(hand) : Vector2.zero;
    }

    public static SteamVR_Controller.Device GetController(HandType hand)
    {
        Refresh();
        // For a missing hand this returns a Device on the invalid index instead of null.
        if (!Valid(hand))
            return new SteamVR_Controller.Device(OpenVR.k_unTrackedDeviceIndexInvalid);
        return SteamVR_Controller.Input((int)deviceIndex[(int)hand]);
    }

    // True while any button of either controller is held or a stick or trigger is moved.
    public static bool AnyInput()
    {
        Refresh();
        for (int i = 0; i < touchButtonCount; i++)
            if (touchHeld[i])
                return true;
        for (int i = 0; i < buttonCount; i++)
            if (buttonHeld[i])
                return true;
        for (int h = 0; h < 2; h++)
        {
            // The thresholds are a trigger above 0.1 and a stick magnitude above 0.2, since 0.2
            // squared is 0.04. For example, a stick at (0.15, 0.15) has sqrMagnitude 0.045, which
            // counts.
            if (TriggerValue((HandType)h) > 0.1f || PadAxis((HandType)h).sqrMagnitude > 0.04f)
                return true;
        }
        return false;
    }

    // Once a frame: finds the controllers, and moves this frame's button states to the previous ones.
    static void Refresh()
    {
        // This guard makes repeated calls in one frame cheap and keeps prev from being overwritten
        // twice, which would make GetDown miss presses.
        if (lastFrame == Time.frameCount)
            return;
        lastFrame = Time.frameCount;

        // Outside OpenVR both indices become invalid, so every read returns false or zero.
        CVRSystem system = PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR ? OpenVR.System : null;
        deviceIndex[0] = system != null ? system.GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole.LeftHand) : OpenVR.k_unTrackedDeviceIndexInvalid;
        deviceIndex[1] = system != null ? system.GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole.RightHand) : OpenVR.k_unTrackedDeviceIndexInvalid;
        // This runs after the indices are set, because it reads the controller type from them.
        UpdateControllerType();

        for (int i = 0; i < touchButtonCount; i++)
        {
            // Prev must be copied before held is overwritten, or GetDown and GetUp would never
            // fire.
            touchPrev[i] = touchHeld[i];
            touchHeld[i] = ReadTouchButton((TouchButton)i);
        }
        for (int i = 0; i < buttonCount; i++)
        {
            buttonPrev[i] = buttonHeld[i];
            buttonHeld[i] = ReadButton((Button)i);
        }

        // PressAndTouch: a press latches the pad, lifting the finger lets it go.
        for (int h = 0; h < 2; h++)
        {
            // A click takes precedence. A touch without a click leaves the latch as it was, so
            // touching alone never sets it.
            if (Pressed((HandType)h, EVRButtonId.k_EButton_SteamVR_Touchpad))
                padLatched[h] = true;
            else if (!Touched((HandType)h, EVRButtonId.k_EButton_SteamVR_Touchpad))
                padLatched[h] = false;
        }
    }

    static void UpdateControllerType()
    {
        string type = "";
        SteamVR steamVR = PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR ? SteamVR.instance : null;
        if (steamVR != null)
        {
            // Left is tried before right, and the first readable value wins.
            for (int h = 0; h < 2 && type == ""; h++)
            {
                if (deviceIndex[h] == OpenVR.k_unTrackedDeviceIndexInvalid)
                    continue;
                string value = steamVR.GetStringProperty(ETrackedDeviceProperty.Prop_ControllerType_String, deviceIndex[h]);
                // A failed read returns the error's name.
                if (!string.IsNullOrEmpty(value) && !value.StartsWith("TrackedProp_"))
                    type = value;
            }
        }
        // The type is rewritten every frame, so losing both controllers clears it.
        controllerType = type;
        if (type == "")
            return;

        Analytics.handControllers = type;
        // The hand models are offset for the controller once both hands exist.
        if (offsetControllerType != type && HandGrabber.HandGrabbers[0] != null && HandGrabber.HandGrabbers[1] != null)
        {
            // The type is recorded before the offset, so the offset runs once per new type. Until
            // both hands exist, the check is retried each frame.
            offsetControllerType = type;
            HandGrabber.OffsetHands(type);
        }
    }

    static bool ReadTouchButton(TouchButton button)
    {
        switch (button)
        {
            case TouchButton.A: return Pressed(HandType.Right, EVRButtonId.k_EButton_A);
            case TouchButton.X: return Pressed(HandType.Left, EVRButtonId.k_EButton_A);
            case TouchButton.B: return Pressed(HandType.Right, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.Y: return Pressed(HandType.Left, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.LTrigger: return Pressed(HandType.Left, EVRButtonId.k_EButton_SteamVR_Trigger);
            case TouchButton.RTrigger: return Pressed(HandType.Right, EVRButtonId.k_EButton_SteamVR_Trigger);
            case TouchButton.LGrip: return Pressed(HandType.Left, EVRButtonId.k_EButton_Grip);
            case TouchButton.RGrip: return Pressed(HandType.Right, EVRButtonId.k_EButton_Grip);
            // Unlike LGrip, which is the digital grip button, the hand trigger uses the analog
            // grip against HandTriggerThreshold.
            case TouchButton.LHandTrigger: return GripValue(HandType.Left) > HandTriggerThreshold;
            case TouchButton.RHandTrigger: return GripValue(HandType.Right) > HandTriggerThreshold;
            case TouchButton.LThumbstick: return Pressed(HandType.Left, EVRButtonId.k_EButton_SteamVR_Touchpad);
            case TouchButton.RThumbstick: return Pressed(HandType.Right, EVRButtonId.k_EButton_SteamVR_Touchpad);
            // The stick clicked while pushed down.
            case TouchButton.LThumbstickDown: return Pressed(HandType.Left, EVRButtonId.k_EButton_SteamVR_Touchpad) && PadAxis(HandType.Left).y < -DirectionThreshold;
            case TouchButton.RThumbstickDown: return Pressed(HandType.Right, EVRButtonId.k_EButton_SteamVR_Touchpad) && PadAxis(HandType.Right).y < -DirectionThreshold;
            case TouchButton.LMenu: return Pressed(HandType.Left, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.RMenu: return Pressed(HandType.Right, EVRButtonId.k_EButton_ApplicationMenu);
            case TouchButton.LSystem: return Pressed(HandType.Left, EVRButtonId.k_EButton_System);
            case TouchButton.RSystem: return Pressed(HandType.Right, EVRButtonId.k_EButton_System);
            // Stick directions: tilted past half way.
            case TouchButton.LDpadUp: return PadAxis(HandType.Left).y > DirectionThreshold;
            case TouchButton.LDpadDown: return PadAxis(HandType.Left).y < -DirectionThreshold;
            case TouchButton.LDpadLeft: return PadAxis(HandType.Left).x < -DirectionThreshold;
            case TouchButton.LDpadRight: return PadAxis(HandType.Left).x > DirectionThreshold;
            case TouchButton.RDpadUp: return PadAxis(HandType.Right).y > DirectionThreshold;
            case TouchButton.RDpadDown: return PadAxis(HandType.Right).y < -DirectionThreshold;
            case TouchButton.RDpadLeft: return PadAxis(HandType.Right).x < -DirectionThreshold;
            case TouchButton.RDpadRight: return PadAxis(HandType.Right).x > DirectionThreshold;
        }
        // Values without a case read as not pressed.
        return false;
    }

    static bool ReadButton(Button button)
    {
        switch (button)
        {
            case Button.A: return Pressed(HandType.Right, EVRButtonId.k_EButton_A);
            case Button.X: return Pressed(HandType.Left, EVRButtonId.k_EButton_A);
            case Button.B: return Pressed(HandType.Right, EVRButtonId.k_EButton_ApplicationMenu);
            case Button.Y: return Pressed(HandType.Left, EVRButtonId.k_EButton_ApplicationMenu);
            case Button.LTrigger: return Pressed(HandType.Left, EVRButtonId.k_EButton_SteamVR_Trigger);
            case Button.RTrigger: return Pressed(HandType.Right, EVRButtonId.k_EButton_SteamVR_Trigger);
            // In Button mode the hand trigger is the digital grip press, unlike in TouchButton.
            case Button.LGrip:
            case Button.LHandTrigger: return Pressed(HandType.Left, EVRButtonId.k_EButton_Grip);
            case Button.RGrip:
            case Button.RHandTrigger: return Pressed(HandType.Right, EVRButtonId.k_EButton_Grip);
            case Button.LThumbstick: return Pressed(HandType.Left, EVRButtonId.k_EButton_SteamVR_Touchpad);
            case Button.RThumbstick: return Pressed(HandType.Right, EVRButtonId.k_EButton_SteamVR_Touchpad);
            case Button.LMenu: return Pressed(HandType.Left, EVRButtonId.k_EButton_ApplicationMenu);
            case Button.RMenu: return Pressed(HandType.Right, EVRButtonId.k_EButton_ApplicationMenu);
            case Button.LSystem: return Pressed(HandType.Left, EVRButtonId.k_EButton_System);
            case Button.RSystem: return Pressed(HandType.Right, EVRButtonId.k_EButton_System);
            // The touchpad pressed on one of its four sides.
            case Button.LPadUp: return PadDirection(HandType.Left) == 0;
            case Button.LPadDown: return PadDirection(HandType.Left) == 1;
            case Button.LPadLeft: return PadDirection(HandType.Left) == 2;
            case Button.LPadRight: return PadDirection(HandType.Left) == 3;
            case Button.RPadUp: return PadDirection(HandType.Right) == 0;
            case Button.RPadDown: return PadDirection(HandType.Right) == 1;
            case Button.RPadLeft: return PadDirection(HandType.Right) == 2;
            case Button.RPadRight: return PadDirection(HandType.Right) == 3;
        }
        return false;
    }

    // 0 up, 1 down, 2 left, 3 right, -1 when the pad is not pressed or pressed in its centre.
    static int PadDirection(HandType hand)
    {
        // For example, a click at (0.3, -0.5) has a magnitude of about 0.58 and |y| ≥ |x| with y <
        // 0, which gives 1 (down). A diagonal tie such as (0.5, 0.5) goes to the vertical axis and
        // gives 0 (up).
        if (!Pressed(hand, EVRButtonId.k_EButton_SteamVR_Touchpad))
            return -1;
        Vector2 axis = PadAxis(hand);
        if (axis.magnitude < PadCenter)
            return -1;
        if (Mathf.Abs(axis.y) >= Mathf.Abs(axis.x))
            return axis.y > 0 ? 0 : 1;
        return axis.x < 0 ? 2 : 3;
    }

    static bool Valid(HandType hand)
    {
        // This also rejects hand values other than Left and Right before they index deviceIndex.
        return (hand == HandType.Left || hand == HandType.Right) && deviceIndex[(int)hand] != OpenVR.k_unTrackedDeviceIndexInvalid;
    }

    /// <summary>
    /// This does no check of its own, so each caller tests Valid first.
    /// </summary>
    static SteamVR_Controller.Device Device(HandType hand)
    {
        return SteamVR_Controller.Input((int)deviceIndex[(int)hand]);
    }

    static bool Pressed(HandType hand, EVRButtonId id)
    {
        return Valid(hand) && Device(hand).GetPress(id);
    }

    static bool Touched(HandType hand, EVRButtonId id)
    {
        return Valid(hand) && Device(hand).GetTouch(id);
    }

    static Vector2 PadAxis(HandType hand)
    {
        return Valid(hand) ? Device(hand).GetAxis(EVRButtonId.k_EButton_SteamVR_Touchpad) : Vector2.zero;
    }

    static float TriggerValue(HandType hand)
    {
        // The trigger's analog value is the x component of its axis.
        return Valid(hand) ? Device(hand).GetAxis(EVRButtonId.k_EButton_SteamVR_Trigger).x : 0f;
    }

    // The analog grip where the controller has one, else the grip button as 0 or 1.
    static float GripValue(HandType hand)
    {
        if (!Valid(hand))
            return 0f;
        // For example, an analog grip of 0.3 without a click gives 0.3, and with the grip button
        // pressed it gives 1.
        float value = Device(hand).GetAxis(EVRButtonId.k_EButton_Axis2).x;
        return Mathf.Max(value, Device(hand).GetPress(EVRButtonId.k_EButton_Grip) ? 1f : 0f);
    }
}
