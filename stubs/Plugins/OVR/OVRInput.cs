// Stand-in for the Oculus Integration's OVRInput (Oculus plugin, not available here): the Touch controllers are the driver's (StandIn.Engine.VRControls) while it has loaded the Oculus headset; else buttons read false, axes zero and poses identity.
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

    // The Touch controllers are the driver's (StandIn.Engine.VRControls) while the Oculus headset is loaded.
    // Triggers and stick directions count as buttons from half way; sticks have no dead zone.
    const float AxisAsButton = 0.5f;
    static float Value(string name, bool last = false) =>
        StandIn.Engine.VRDevice != "Oculus" ? 0f : StandIn.Engine.Read(last ? StandIn.Engine.lastVRControls : StandIn.Engine.frameVRControls, name);
    static Vector3 Vector(string name) => new Vector3(Value(name + "X"), Value(name + "Y"), Value(name + "Z"));

    static bool Pressed(string name, bool last)
    {
        if (name == null) return false;
        foreach (string side in new[] { "L", "R" })
        {
            string stick = side + "Thumbstick";
            if (name == stick + "Up") return Value(stick + "Y", last) >= AxisAsButton;
            if (name == stick + "Down") return Value(stick + "Y", last) <= -AxisAsButton;
            if (name == stick + "Left") return Value(stick + "X", last) <= -AxisAsButton;
            if (name == stick + "Right") return Value(stick + "X", last) >= AxisAsButton;
        }
        return Value(name, last) >= AxisAsButton;
    }

    // A virtual control is the primary (left) or secondary (right) one of both controllers, or the
    // given controller's own.
    static string Raw(string virtualName, Controller controller)
    {
        bool left = (controller & Controller.Touch) == Controller.LTouch, right = (controller & Controller.Touch) == Controller.RTouch;
        string side = right ? "R" : "L";
        switch (virtualName)
        {
            case "One": return left ? "X" : "A";
            case "Two": return left ? "Y" : "B";
            case "Three": return left || right ? null : "X";
            case "Four": return left || right ? null : "Y";
            case "Start": return "Start";
            case "PrimaryIndexTrigger": return side + "IndexTrigger";
            case "PrimaryHandTrigger": return side + "HandTrigger";
            case "PrimaryThumbstick": return side + "Thumbstick";
            case "SecondaryIndexTrigger": return left || right ? null : "RIndexTrigger";
            case "SecondaryHandTrigger": return left || right ? null : "RHandTrigger";
            case "SecondaryThumbstick": return left || right ? null : "RThumbstick";
        }
        return null;
    }

    // Held when any control of the mask is.
    static bool Any<T>(T mask, System.Func<string, bool> held) where T : System.Enum
    {
        long bits = System.Convert.ToInt64(mask);
        foreach (T flag in System.Enum.GetValues(typeof(T)))
        {
            long bit = System.Convert.ToInt64(flag);
            if (bit != 0 && (bit & (bit - 1)) == 0 && (bits & bit) != 0 && held(flag.ToString())) return true;
        }
        return false;
    }

    public static bool Get(Button virtualMask, Controller controllerMask = Controller.Active) => Any(virtualMask, n => Pressed(Raw(n, controllerMask), false));
    /// <summary>
    /// This and the raw overloads of GetDown, GetUp and the raw axis Get below ignore
    /// controllerMask and read the named control whatever the mask, whereas OVRInput reads raw
    /// controls only from the controllers in the mask.
    /// </summary>
    public static bool Get(RawButton rawMask, Controller controllerMask = Controller.Active) => Any(rawMask, n => Pressed(n, false));
    public static bool GetDown(Button virtualMask, Controller controllerMask = Controller.Active) => Any(virtualMask, n => Pressed(Raw(n, controllerMask), false) && !Pressed(Raw(n, controllerMask), true));
    public static bool GetDown(RawButton rawMask, Controller controllerMask = Controller.Active) => Any(rawMask, n => Pressed(n, false) && !Pressed(n, true));
    public static bool GetUp(Button virtualMask, Controller controllerMask = Controller.Active) => Any(virtualMask, n => !Pressed(Raw(n, controllerMask), false) && Pressed(Raw(n, controllerMask), true));
    public static bool GetUp(RawButton rawMask, Controller controllerMask = Controller.Active) => Any(rawMask, n => !Pressed(n, false) && Pressed(n, true));

    public static float Get(Axis1D virtualMask, Controller controllerMask = Controller.Active) => Value(Raw(virtualMask.ToString(), controllerMask));
    public static float Get(RawAxis1D rawMask, Controller controllerMask = Controller.Active) => Value(rawMask.ToString());

    // The third argument is the project's own addition (src/VirtualGamepadInput.cs:553, which
    // reshapes the stick itself): it reads the stick without the stock dead zone.
    public static Vector2 Get(Axis2D virtualMask, Controller controllerMask = Controller.Active, bool ignoreDeadzone = false) => Stick(Raw(virtualMask.ToString(), controllerMask));
    public static Vector2 Get(RawAxis2D rawMask, Controller controllerMask = Controller.Active, bool ignoreDeadzone = false) => Stick(rawMask.ToString());
    static Vector2 Stick(string name) => new Vector2(Value(name + "X"), Value(name + "Y"));

    static string Hand(Controller controller) => controller == Controller.LTouch ? "L" : controller == Controller.RTouch ? "R" : null;
    /// <summary>
    /// True for LTouch or RTouch whenever the driver has the Oculus headset loaded, with no check
    /// that the controller is really tracked, unlike OVRInput, which reports the runtime's tracking
    /// state; Touch, Active and other masks give false.
    /// </summary>
    public static bool GetControllerPositionTracked(Controller controllerType) => StandIn.Engine.VRDevice == "Oculus" && Hand(controllerType) != null;
    public static Vector3 GetLocalControllerPosition(Controller controllerType) => Vector(Hand(controllerType) + "Position");
    public static Quaternion GetLocalControllerRotation(Controller controllerType) => Quaternion.Euler(Vector(Hand(controllerType) + "Rotation"));
    public static Vector3 GetLocalControllerVelocity(Controller controllerType) => Vector(Hand(controllerType) + "Velocity");
    public static Vector3 GetLocalControllerAngularVelocity(Controller controllerType) => Vector(Hand(controllerType) + "AngularVelocity");

    /// <summary>
    /// Does nothing here, while OVRInput starts the controllers' haptics with this frequency and
    /// amplitude; no vibration is felt or recorded.
    /// </summary>
    public static void SetControllerVibration(float frequency, float amplitude, Controller controllerMask = Controller.Active) { }
}
