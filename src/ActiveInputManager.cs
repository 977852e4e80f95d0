using UnityEngine;

// Tells whether the player uses the VR hands or desktop-style input (gamepad, keyboard, mouse). In VR
// the hands are active until the gamepad, a key or a mouse button is used, and become active again as
// soon as a VR controller is used or moved. Without VR they never are.
public static class ActiveInputManager
{
    const float MovedSpeed = 0.5f;

    static bool handActive = true;
    static int lastFrame = -1;

    public static bool IsHandActive
    {
        get
        {
            Refresh();
            return PlayerVRSetup.VREnabled && handActive;
        }
    }

    public static bool ShouldHideHand
    {
        get { return !IsHandActive; }
    }

    static void Refresh()
    {
        if (lastFrame == Time.frameCount)
            return;
        lastFrame = Time.frameCount;
        if (!PlayerVRSetup.VREnabled)
            return;

        if (ControllerUsed())
            handActive = true;
        else if (XInput.AnyInput() || Input.anyKeyDown)
            handActive = false;
    }

    static bool ControllerUsed()
    {
        switch (PlayerVRSetup.VRMode)
        {
            case PlayerVRSetup.VRSDK.Oculus:
                OVRInput.Controller touch = OVRInput.Controller.Touch;
                return OVRInput.Get(OVRInput.RawButton.Any, touch)
                    || OVRInput.Get(OVRInput.RawAxis1D.LIndexTrigger, touch) > 0.1f
                    || OVRInput.Get(OVRInput.RawAxis1D.RIndexTrigger, touch) > 0.1f
                    || OVRInput.Get(OVRInput.RawAxis2D.LThumbstick, touch).sqrMagnitude > 0.04f
                    || OVRInput.Get(OVRInput.RawAxis2D.RThumbstick, touch).sqrMagnitude > 0.04f
                    || OVRInput.GetLocalControllerVelocity(OVRInput.Controller.LTouch).magnitude > MovedSpeed
                    || OVRInput.GetLocalControllerVelocity(OVRInput.Controller.RTouch).magnitude > MovedSpeed;
            case PlayerVRSetup.VRSDK.OpenVR:
                return SteamVRInput.AnyInput()
                    || SteamVRInput.GetController(HandType.Left).velocity.magnitude > MovedSpeed
                    || SteamVRInput.GetController(HandType.Right).velocity.magnitude > MovedSpeed;
        }
        return false;
    }
}
