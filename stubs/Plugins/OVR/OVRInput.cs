// Stand-in for the Oculus Integration's OVRInput (Oculus plugin, not available here): no controller is connected, so buttons read false, axes zero and poses identity.
using UnityEngine;

public static partial class OVRInput
{
    [System.Flags]
    public enum Controller
    {
        None = 0,
        LTouch = 0x01,
        RTouch = 0x02,
        Touch = LTouch | RTouch,
        Remote = 0x04,
        Gamepad = 0x10,
        Active = unchecked((int)0x80000000),
        All = ~None,
    }

    [System.Flags]
    public enum Button
    {
        None = 0,
        One = 0x01,
        Two = 0x02,
        Three = 0x04,
        Four = 0x08,
        Start = 0x100,
        Back = 0x200,
        PrimaryIndexTrigger = 0x2000,
        PrimaryHandTrigger = 0x4000,
        PrimaryThumbstick = 0x8000,
        SecondaryIndexTrigger = 0x200000,
        SecondaryHandTrigger = 0x400000,
        SecondaryThumbstick = 0x800000,
        Any = ~None,
    }

    [System.Flags]
    public enum RawButton
    {
        None = 0,
        A = 0x01,
        B = 0x02,
        RThumbstick = 0x04,
        X = 0x100,
        Y = 0x200,
        LThumbstick = 0x400,
        LThumbstickUp = 0x10,
        LThumbstickDown = 0x20,
        LThumbstickLeft = 0x40,
        LThumbstickRight = 0x80,
        RThumbstickUp = 0x1000,
        RThumbstickDown = 0x2000,
        RThumbstickLeft = 0x4000,
        RThumbstickRight = 0x8000,
        Start = 0x100000,
        Back = 0x200000,
        RIndexTrigger = 0x4000000,
        RHandTrigger = 0x8000000,
        LIndexTrigger = 0x10000000,
        LHandTrigger = 0x20000000,
        Any = ~None,
    }

    [System.Flags]
    public enum Axis1D
    {
        None = 0,
        PrimaryIndexTrigger = 0x01,
        SecondaryIndexTrigger = 0x02,
        PrimaryHandTrigger = 0x04,
        SecondaryHandTrigger = 0x08,
        Any = ~None,
    }

    [System.Flags]
    public enum RawAxis1D
    {
        None = 0,
        LIndexTrigger = 0x01,
        RIndexTrigger = 0x02,
        LHandTrigger = 0x04,
        RHandTrigger = 0x08,
        Any = ~None,
    }

    [System.Flags]
    public enum Axis2D
    {
        None = 0,
        PrimaryThumbstick = 0x01,
        SecondaryThumbstick = 0x02,
        Any = ~None,
    }

    [System.Flags]
    public enum RawAxis2D
    {
        None = 0,
        LThumbstick = 0x01,
        RThumbstick = 0x02,
        Any = ~None,
    }

    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool Get(RawButton rawMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetDown(RawButton rawMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active) => false;
    public static bool GetUp(RawButton rawMask, Controller controllerMask = Controller.Active) => false;

    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active) => 0f;
    public static float Get(RawAxis1D rawMask, Controller controllerMask = Controller.Active) => 0f;

    // The third argument is the project's own addition (src/VirtualGamepadInput.cs:553, which
    // reshapes the stick itself): it reads the stick without the stock dead zone.
    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active, bool ignoreDeadzone = false) => Vector2.zero;
    public static Vector2 Get(RawAxis2D rawMask, Controller controllerMask = Controller.Active, bool ignoreDeadzone = false) => Vector2.zero;


    public static bool GetControllerPositionTracked(Controller controllerType) => false;
    public static Vector3 GetLocalControllerPosition(Controller controllerType) => Vector3.zero;
    public static Quaternion GetLocalControllerRotation(Controller controllerType) => Quaternion.identity;
    public static Vector3 GetLocalControllerVelocity(Controller controllerType) => Vector3.zero;
    public static Vector3 GetLocalControllerAngularVelocity(Controller controllerType) => Vector3.zero;

    public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active) { }
}
