/*
 * Turns VR controller input into a virtual gamepad of 15 buttons and 10 half-axes, each addressed
 * by an integer index. The source is the Oculus SDK, SteamVR in Touch mode or OpenVR with
 * touchpads, checked in that order. Button edges come from per-call down/up queries mapped for
 * each source. A shared array records held buttons, and only those two queries set or clear it.
 * Stick and pad positions are sampled once per frame, pushed toward a square, split into signed
 * halves, quantized to sevenths and scaled to the short range. A held modifier turns the left
 * stick or pad into a d-pad: the right stick click on Oculus and Touch, the left grip on OpenVR.
 */
using UnityEngine;
using System.Runtime.CompilerServices;

public class VirtualGamepadInput
{
    /// <summary>
    /// Each stick direction is its own half-axis, so it can be bound like a separate analog input.
    /// GetAxis keeps only the half whose sign matches, per negativeAxis.
    /// </summary>
    public enum Axis
    {
        LThumbstickLeft,
        LThumbstickRight,
        LThumbstickUp,
        LThumbstickDown,
        RThumbstickLeft,
        RThumbstickRight,
        RThumbstickUp,
        RThumbstickDown,
        LTrigger,
        RTrigger
    }
    /// <summary>
    /// Callers pass these as ints, so member order is the index into isPressed and GetButton's
    /// lookup.
    /// </summary>
    public enum Button
    {
        A,
        B,
        X,
        Y,
        LShoulder,
        RShoulder,
        Start,
        Back,
        LThumbstick,
        RThumbstick,
        Guide,
        DpadRight,
        DpadLeft,
        DpadDown,
        DpadUp
    }

    public enum OpenVRAnalogMode
    {
        DownAndTouch,
        Down,
        Touch
    }

    /// <summary>
    /// Sizes of the per-index arrays below. They must match the member counts of Button (15) and
    /// Axis (10), or indexing past them throws.
    /// </summary>
    public static int BUTTON_COUNT = 15;
    public static int AXIS_COUNT = 10;

    /// <summary>
    /// Full deflection for GetAxis: a half-axis at 1 reports 32767 and one at -1 reports -32767.
    /// </summary>
    public static int AXIS_MAX_VALUE = short.MaxValue;

    /// <summary>
    /// Half-axes listed here keep only negative values. Every other axis keeps only positive
    /// values.
    /// </summary>
    static Axis[] negativeAxis = {Axis.LThumbstickLeft, Axis.LThumbstickDown, Axis.RThumbstickLeft, Axis.RThumbstickDown };

    /// <summary>
    /// Last quantized value per axis index, used by GetAxis to detect change. It is shared by all
    /// callers, so once one read sees a change, a later diffOnly read of that axis gets the
    /// no-change sentinel until the value moves again.
    /// </summary>
    public static float[] prevAxis = new float[AXIS_COUNT];

    /// <summary>
    /// Held state per button index. GetButtonDown sets it only on a detected press edge and
    /// GetButtonUp clears it only on a detected release edge.
    /// </summary>
    public static bool[] isPressed = new bool[BUTTON_COUNT];

    /// <summary>
    /// Chooses between the two OpenVR button layouts. When true, it also makes LTrigger read the
    /// left trigger's analog value instead of the pad.
    /// </summary>
    static bool openVRMultiButtonsLayout = true;

    /// <summary>
    /// Returns true only on the frame a mapped input goes down. An index with no matching case
    /// returns false and leaves isPressed alone.
    /// </summary>
    public static bool GetButtonDown(int index)
    {
        Button button = (Button)index;
        bool pressed = false;


        // The face and shoulder switch and the d-pad switch cover disjoint buttons. So each
        // button's result comes from at most one query even though pressed can be reassigned.
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            switch (button)
            {
                case Button.A:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.A, OVRInput.Controller.Touch);
                    break;
                case Button.B:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.B, OVRInput.Controller.Touch);
                    break;
                case Button.X:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.Y:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.LShoulder:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.LThumbstick, OVRInput.Controller.Touch);
                    break;
                case Button.RShoulder:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.Start:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.Y, OVRInput.Controller.Touch);
                    break;
                case Button.Back:
                    pressed = OVRInput.GetDown(OVRInput.RawButton.X, OVRInput.Controller.Touch);
                    break;
            }

            // D-pad buttons respond only while the right stick is held clicked; the left stick's
            // directional clicks then stand in for the d-pad. Without the modifier they stay
            // false.
            if (OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch))
            {
                switch (button)
                {
                    case Button.DpadRight:
                        pressed = OVRInput.GetDown(OVRInput.RawButton.LThumbstickRight, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadLeft:
                        pressed = OVRInput.GetDown(OVRInput.RawButton.LThumbstickLeft, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadDown:
                        pressed = OVRInput.GetDown(OVRInput.RawButton.LThumbstickDown, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadUp:
                        pressed = OVRInput.GetDown(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch);
                        break;
                }
            }
        }
        else if (SteamVRInput.TouchMode)
        {
            // Touch mode is tested before the OpenVR branch, so it wins for any non-Oculus mode.
            // It repeats the Oculus layout through the TouchButton names.
            switch (button)
            {
                case Button.A:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.A);
                    break;
                case Button.B:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.B);
                    break;
                case Button.X:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.RTrigger);
                    break;
                case Button.Y:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.RGrip);
                    break;
                case Button.LShoulder:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LThumbstick);
                    break;
                case Button.RShoulder:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LTrigger);
                    break;
                case Button.Start:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.Y);
                    break;
                case Button.Back:
                    pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.X);
                    break;
            }

            if (SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick))
            {
                switch (button)
                {
                    case Button.DpadRight:
                        pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LDpadRight);
                        break;
                    case Button.DpadLeft:
                        pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LDpadLeft);
                        break;
                    case Button.DpadDown:
                        pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LDpadDown);
                        break;
                    case Button.DpadUp:
                        pressed = SteamVRInput.GetDown(SteamVRInput.TouchButton.LDpadUp);
                        break;
                }
            }
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            // Both layouts spread the right pad's four quadrants, triggers, grip and menu buttons
            // over the eight face, shoulder and menu buttons. They differ only in which input
            // feeds which button.
            if (openVRMultiButtonsLayout)
            {
                switch (button)
                {
                    case Button.A:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadUp);
                        break;
                    case Button.B:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RTrigger);
                        break;
                    case Button.X:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RMenu);
                        break;
                    case Button.Y:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RGrip);
                        break;
                    case Button.LShoulder:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadLeft);
                        break;
                    case Button.RShoulder:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadRight);
                        break;
                    case Button.Start:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LMenu);
                        break;
                    case Button.Back:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadDown);
                        break;
                }
            }
            else
            {
                switch (button)
                {
                    case Button.A:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadDown);
                        break;
                    case Button.B:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadRight);
                        break;
                    case Button.X:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadLeft);
                        break;
                    case Button.Y:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RPadUp);
                        break;
                    case Button.LShoulder:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LTrigger);
                        break;
                    case Button.RShoulder:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RTrigger);
                        break;
                    case Button.Start:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.RMenu);
                        break;
                    case Button.Back:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LMenu);
                        break;
                }
            }

            // On OpenVR the left grip is the d-pad modifier, and the left pad's quadrants become
            // the four directions.
            if (SteamVRInput.Get(SteamVRInput.Button.LGrip))
            {
                switch (button)
                {
                    case Button.DpadLeft:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LPadLeft);
                        break;
                    case Button.DpadRight:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LPadRight);
                        break;
                    case Button.DpadUp:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LPadUp);
                        break;
                    case Button.DpadDown:
                        pressed = SteamVRInput.GetDown(SteamVRInput.Button.LPadDown);
                        break;
                }
            }
        }

        // The flag stays set until GetButtonUp sees the matching release. GetButton stays true for
        // a button whose release is never polled.
        if (pressed)
        {
            isPressed[index] = true;
        }

        return pressed;
    }

    /// <summary>
    /// Reads the flag kept by the edge queries rather than the controller. It is only current if
    /// GetButtonDown and GetButtonUp are polled for this index.
    /// </summary>
    public static bool GetButton(int index)
    {
        return isPressed[index];
    }

    /// <summary>
    /// Mirrors GetButtonDown with release edges, plus one extra rule: releasing the d-pad modifier
    /// reports a release for all four directions that frame.
    /// </summary>
    public static bool GetButtonUp(int index)
    {
        Button button = (Button)index;
        bool pressed = false;

        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            switch (button)
            {
                case Button.A:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.A, OVRInput.Controller.Touch);
                    break;
                case Button.B:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.B, OVRInput.Controller.Touch);
                    break;
                case Button.X:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.RIndexTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.Y:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.RHandTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.LShoulder:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.LThumbstick, OVRInput.Controller.Touch);
                    break;
                case Button.RShoulder:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.LIndexTrigger, OVRInput.Controller.Touch);
                    break;
                case Button.Start:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.Y, OVRInput.Controller.Touch);
                    break;
                case Button.Back:
                    pressed = OVRInput.GetUp(OVRInput.RawButton.X, OVRInput.Controller.Touch);
                    break;
            }

            if (OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch))
            {
                switch (button)
                {
                    case Button.DpadRight:
                        pressed = OVRInput.GetUp(OVRInput.RawButton.LThumbstickRight, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadLeft:
                        pressed = OVRInput.GetUp(OVRInput.RawButton.LThumbstickLeft, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadDown:
                        pressed = OVRInput.GetUp(OVRInput.RawButton.LThumbstickDown, OVRInput.Controller.Touch);
                        break;
                    case Button.DpadUp:
                        pressed = OVRInput.GetUp(OVRInput.RawButton.LThumbstickUp, OVRInput.Controller.Touch);
                        break;
                }
            }
            else if(OVRInput.GetUp(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch))
            {
                // A d-pad direction pressed under the modifier would otherwise keep its flag once
                // the modifier is let go, because the direction's own release is only read while
                // the modifier is held.
                switch (button)
                {
                    case Button.DpadRight:
                    case Button.DpadLeft:
                    case Button.DpadDown:
                    case Button.DpadUp:
                        pressed = true;
                        break;
                }
            }
        }
        else if (SteamVRInput.TouchMode)
        {
            switch (button)
            {
                case Button.A:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.A);
                    break;
                case Button.B:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.B);
                    break;
                case Button.X:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.RTrigger);
                    break;
                case Button.Y:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.RGrip);
                    break;
                case Button.LShoulder:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LThumbstick);
                    break;
                case Button.RShoulder:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LTrigger);
                    break;
                case Button.Start:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.Y);
                    break;
                case Button.Back:
                    pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.X);
                    break;
            }

            if (SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick))
            {
                switch (button)
                {
                    case Button.DpadRight:
                        pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LDpadRight);
                        break;
                    case Button.DpadLeft:
                        pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LDpadLeft);
                        break;
                    case Button.DpadDown:
                        pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LDpadDown);
                        break;
                    case Button.DpadUp:
                        pressed = SteamVRInput.GetUp(SteamVRInput.TouchButton.LDpadUp);
                        break;
                }
            }
            else if (SteamVRInput.GetUp(SteamVRInput.TouchButton.RThumbstick))
            {
                // Same release-all rule for Touch mode when the right stick click is let go.
                switch (button)
                {
                    case Button.DpadRight:
                    case Button.DpadLeft:
                    case Button.DpadDown:
                    case Button.DpadUp:
                        pressed = true;
                        break;
                }
            }
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            if (openVRMultiButtonsLayout)
            {
                switch (button)
                {
                    case Button.A:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadUp);
                        break;
                    case Button.B:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RTrigger);
                        break;
                    case Button.X:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RMenu);
                        break;
                    case Button.Y:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RGrip);
                        break;
                    case Button.LShoulder:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadLeft);
                        break;
                    case Button.RShoulder:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadRight);
                        break;
                    case Button.Start:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LMenu);
                        break;
                    case Button.Back:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadDown);
                        break;
                }
            }
            else
            {
                switch (button)
                {
                    case Button.A:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadDown);
                        break;
                    case Button.B:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadRight);
                        break;
                    case Button.X:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadLeft);
                        break;
                    case Button.Y:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RPadUp);
                        break;
                    case Button.LShoulder:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LTrigger);
                        break;
                    case Button.RShoulder:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RTrigger);
                        break;
                    case Button.Start:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.RMenu);
                        break;
                    case Button.Back:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LMenu);
                        break;
                }
            }

            if (SteamVRInput.Get(SteamVRInput.Button.LGrip))
            {
                switch (button)
                {
                    case Button.DpadLeft:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LPadLeft);
                        break;
                    case Button.DpadRight:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LPadRight);
                        break;
                    case Button.DpadUp:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LPadUp);
                        break;
                    case Button.DpadDown:
                        pressed = SteamVRInput.GetUp(SteamVRInput.Button.LPadDown);
                        break;
                }
            }
            else if (SteamVRInput.GetUp(SteamVRInput.Button.LGrip))
            {
                // Same release-all rule when the grip is let go.
                switch (button)
                {
                    case Button.DpadRight:
                    case Button.DpadLeft:
                    case Button.DpadDown:
                    case Button.DpadUp:
                        pressed = true;
                        break;
                }
            }
        }

        // Only a detected release clears the flag. A false result leaves it as it was.
        if (pressed)
        {
            isPressed[index] = false;
        }

        return pressed;
    }

    /// <summary>
    /// Squared stick or pad positions cached for the frame stamped in lastAnalogUpdateFrame; -1
    /// forces a sample on the first call.
    /// </summary>
    static Vector2 leftAnalog = Vector2.zero;
    static Vector2 rightAnalog = Vector2.zero;
    static int lastAnalogUpdateFrame = -1;

    /// <summary>
    /// Returns the half-axis scaled to 0..±32767, or -999999 when diffOnly is set and the quantized
    /// value matches this index's last read. For example, LThumbstickRight with the stick at x =
    /// 0.6 gives round(4.2) = 4, so 4/7 of 32767, which is 18724. LThumbstickLeft at the same
    /// position gives 0.
    /// </summary>
    public static int GetAxis(int index, bool diffOnly = true)
    {
        Axis axis = (Axis)index;
        float value = 0;

        // Samples both sticks once per frame, so every axis read in a frame sees the same position
        // and the squaring runs once per stick.
        if (lastAnalogUpdateFrame != Time.frameCount)
        {
            if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
            {
                leftAnalog = OVRInput.Get(OVRInput.RawAxis2D.LThumbstick, OVRInput.Controller.Touch, true);
                rightAnalog = OVRInput.Get(OVRInput.RawAxis2D.RThumbstick, OVRInput.Controller.Touch, true);
            }
            else if (SteamVRInput.TouchMode)
            {
                leftAnalog = SteamVRInput.GetAnalog(HandType.Left);
                rightAnalog = SteamVRInput.GetAnalog(HandType.Right);
            }
            else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
            {
                leftAnalog = SteamVRInput.GetViveTouchpadAxis(HandType.Left);
                rightAnalog = SteamVRInput.GetViveTouchpadAxis(HandType.Right);
            }

            // Roundness 5 keeps small deflections nearly unchanged but lets a full diagonal reach
            // 1 on both axes.
            leftAnalog = CircleToSquare(leftAnalog, 5);
            rightAnalog = CircleToSquare(rightAnalog, 5);

            lastAnalogUpdateFrame = Time.frameCount;
        }


        // While the right stick is clicked as the d-pad modifier, the left stick axes read 0. This
        // keeps d-pad use from also moving the stick.
        if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus)
        {
            switch (axis)
            {
                case Axis.LThumbstickLeft:
                case Axis.LThumbstickRight:
                    if (OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch))
                    {
                        value = 0;
                    }
                    else
                    {
                        value = leftAnalog.x;
                    }
                    break;
                case Axis.LThumbstickUp:
                case Axis.LThumbstickDown:
                    if (OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch))
                    {
                        value = 0;
                    }
                    else
                    {
                        value = leftAnalog.y;
                    }
                    break;
                case Axis.RThumbstickLeft:
                case Axis.RThumbstickRight:
                    value = rightAnalog.x;
                    break;
                case Axis.RThumbstickUp:
                case Axis.RThumbstickDown:
                    value = rightAnalog.y;
                    break;
                case Axis.LTrigger:
                    value = OVRInput.Get(OVRInput.RawButton.LHandTrigger, OVRInput.Controller.Touch) ? 1 : 0;
                    break;
                // RTrigger reads the right stick click as all or nothing, so holding the d-pad
                // modifier also reports a full RTrigger.
                case Axis.RTrigger:
                    value = OVRInput.Get(OVRInput.RawButton.RThumbstick, OVRInput.Controller.Touch) ? 1 : 0;
                    break;
            }
        }
        else if (SteamVRInput.TouchMode)
        {
            switch (axis)
            {
                case Axis.LThumbstickLeft:
                case Axis.LThumbstickRight:
                    if (SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick))
                    {
                        value = 0;
                    }
                    else
                    {
                        value = leftAnalog.x;
                    }
                    break;
                case Axis.LThumbstickUp:
                case Axis.LThumbstickDown:
                    if (SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick))
                    {
                        value = 0;
                    }
                    else
                    {
                        value = leftAnalog.y;
                    }
                    break;
                case Axis.RThumbstickLeft:
                case Axis.RThumbstickRight:
                    value = rightAnalog.x;
                    break;
                case Axis.RThumbstickUp:
                case Axis.RThumbstickDown:
                    value = rightAnalog.y;
                    break;
                case Axis.LTrigger:
                    value = SteamVRInput.Get(SteamVRInput.TouchButton.LGrip) ? 1 : 0;
                    break;
                case Axis.RTrigger:
                    value = SteamVRInput.Get(SteamVRInput.TouchButton.RThumbstick) ? 1 : 0;
                    break;
            }
        }
        else if (PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR)
        {
            // The left pad feeds the left-stick axes only while the grip is released. Holding the
            // grip reserves it for the d-pad.
            if (!SteamVRInput.Get(SteamVRInput.Button.LGrip))
            {
                // In press mode each pad quadrant gives -1, 0 or 1. A pad press to the right reads
                // 1 for both LThumbstickLeft and LThumbstickRight, and the sign filter below then
                // zeroes the Left half.
                if (Settings.ViveTouchMode == EmuVR.InputManager.ViveTouchMode.Press)
                {
                    switch (axis)
                    {
                        case Axis.LThumbstickLeft:
                        case Axis.LThumbstickRight:
                            if(SteamVRInput.Get(SteamVRInput.Button.LPadLeft))
                            {
                                value = -1;
                            }
                            else if(SteamVRInput.Get(SteamVRInput.Button.LPadRight))
                            {
                                value = 1;
                            }
                            break;
                        case Axis.LThumbstickUp:
                        case Axis.LThumbstickDown:
                            if (SteamVRInput.Get(SteamVRInput.Button.LPadUp))
                            {
                                value = 1;
                            }
                            else if (SteamVRInput.Get(SteamVRInput.Button.LPadDown))
                            {
                                value = -1;
                            }
                            break;
                    }
                }
                else
                {
                    if (axis == Axis.LThumbstickLeft || axis == Axis.LThumbstickRight)
                    {
                        value = leftAnalog.x;
                    }
                    else if (axis == Axis.LThumbstickUp || axis == Axis.LThumbstickDown)
                    {
                        value = leftAnalog.y;
                    }
                }
            }

            // The right pad feeds the right-stick axes only under the grip. Without the grip, its
            // quadrants are read as buttons in either layout.
            if (SteamVRInput.Get(SteamVRInput.Button.LGrip))
            {
                if (axis == Axis.RThumbstickLeft || axis == Axis.RThumbstickRight)
                {
                    value = rightAnalog.x;
                }
                else if (axis == Axis.RThumbstickUp || axis == Axis.RThumbstickDown)
                {
                    value = rightAnalog.y;
                }
            }

            // Overrides any earlier value with the left trigger's analog pull.
            if(openVRMultiButtonsLayout && axis == Axis.LTrigger)
            {
                value = SteamVRInput.GetTriggerValue(HandType.Left);
            }
        }

        // Keeps only the half that matches the axis's direction. For example, y = -0.5 gives -0.5
        // on LThumbstickDown and 0 on LThumbstickUp.
        if (System.Array.IndexOf(negativeAxis, axis) > -1)
        {
            value = Mathf.Min(0, value);
        }
        else
        {
            value = Mathf.Max(0, value);
        }

        // Clamps to ±1 and snaps to sevenths, giving 15 levels from -1 to 1. Small jitter inside
        // one step therefore yields the same value.
        value = Mathf.RoundToInt(Mathf.Clamp(value, -1, 1) * 7) / 7.0f;

        // Compares the quantized value, so only a step change counts as new.
        if (prevAxis[index] != value)
        {
            prevAxis[index] = value;
        }
        else if (diffOnly)
        {
            // The sentinel lies outside ±32767, so callers can tell "no change" apart from any
            // real reading.
            return -999999;
        }

        value *= AXIS_MAX_VALUE;

        return (int)value;
    }

    /// <summary>
    /// Pushes a round stick position toward a square. The result is blended between the point and a
    /// corner, which is the point scaled until its larger component equals its length. For example,
    /// (0.5, 0.5) has length 0.707 and corner (0.707, 0.707). Weight 0.707^5 ≈ 0.177 gives about
    /// (0.537, 0.537), while a full-length diagonal reaches (1, 1).
    /// </summary>
    static Vector2 CircleToSquare(Vector2 point, float innerRoundness)
    {
        // Shifts atan2 into 0..2π, so angle 0 points along -x and π along +x. The four branches
        // each cover a quarter turn centered on one of those directions, and dividing by the
        // matching |cos| or |sin| gives the corner.
        float angle = Mathf.Atan2(point.y, point.x) + Mathf.PI;
        Vector2 corner = Vector2.zero;

        if (angle <= (Mathf.PI / 4f) || angle > (Mathf.PI * 2f) - (Mathf.PI / 4f))
        {
            corner = point * (1f / Mathf.Cos(angle));
        }
        else if (angle > (Mathf.PI / 4f) && angle <= Mathf.PI - (Mathf.PI / 4f))
        {
            corner = point * (1f / Mathf.Sin(angle));
        }
        else if (angle > Mathf.PI - (Mathf.PI / 4f) && angle <= Mathf.PI + (Mathf.PI / 4f))
        {
            corner = point * (-1f / Mathf.Cos(angle));
        }
        else if (angle > Mathf.PI + (Mathf.PI / 4f) && angle <= (Mathf.PI * 2f) - (Mathf.PI / 4f))
        {
            corner = point * (-1f / Mathf.Sin(angle));
        }

        // Zero roundness skips the blend and returns the fully squared point.
        if (innerRoundness == 0f)
        {
            return corner;
        }
        // The weight grows with length to the given power. The center stays round and only points
        // near the rim approach the square. At the origin the weight is 0 and the point returns
        // unchanged.
        float weight = Mathf.Pow(point.magnitude, innerRoundness);
        return Vector2.Lerp(point, corner, weight);
    }
}
