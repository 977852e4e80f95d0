// Stand-in for the SteamVR 1.x Unity plugin's global classes SteamVR, SteamVR_Utils and SteamVR_Controller (Valve plugin, not available here): no headset, so SteamVR.instance is null and controllers report nothing, unless the driver has loaded the OpenVR headset and its controllers (StandIn.Engine.VRDevice, VRControllers, VRControls).
using UnityEngine;
using Valve.VR;

public partial class SteamVR
{
    static readonly SteamVR running = new SteamVR();
    public static bool active => instance != null;
    public static SteamVR instance => OpenVR.System != null ? running : null;

    public CVRCompositor compositor => OpenVR.Compositor;
    public string hmd_ModelNumber => GetStringProperty(ETrackedDeviceProperty.Prop_ModelNumber_String);

    SteamVR() { }

    // Only the controllers' type is known (StandIn.Engine.VRControllers); any other property fails with
    // its error's name, as the plugin returns it.
    public string GetStringProperty(ETrackedDeviceProperty prop, uint deviceId = OpenVR.k_unTrackedDeviceIndex_Hmd)
        => prop == ETrackedDeviceProperty.Prop_ControllerType_String && OpenVR.Hand(deviceId) != null
            ? StandIn.Engine.VRControllers : ETrackedPropertyError.TrackedProp_InvalidDevice.ToString();
}

public partial class SteamVR_Utils
{
    public partial struct RigidTransform
    {
        public Vector3 pos;
        public Quaternion rot;

        public static RigidTransform identity => new RigidTransform(Vector3.zero, Quaternion.identity);

        public RigidTransform(Vector3 pos, Quaternion rot)
        {
            this.pos = pos;
            this.rot = rot;
        }

        // OpenVR is right-handed; Unity is left-handed: the z row and column change sign.
        public RigidTransform(HmdMatrix34_t pose)
        {
            pos = new Vector3(pose.m3, pose.m7, -pose.m11);
            Vector3 forward = new Vector3(-pose.m2, -pose.m6, pose.m10);
            Vector3 up = new Vector3(pose.m1, pose.m5, -pose.m9);
            rot = forward == Vector3.zero ? Quaternion.identity : Quaternion.LookRotation(forward, up);
        }
    }
}

public partial class SteamVR_Controller
{
    public partial class Device
    {
        public uint index { get; private set; }
        public bool valid => Hand != null;
        public bool connected => Hand != null;
        public SteamVR_Utils.RigidTransform transform => new SteamVR_Utils.RigidTransform(Vector("Position"), Quaternion.Euler(Vector("Rotation")));
        public Vector3 velocity => Vector("Velocity");
        public Vector3 angularVelocity => Vector("AngularVelocity");

        public Device(uint i) { index = i; }

        // The driver's controller in this hand (StandIn.Engine.VRControls): k_EButton_A is A (right) or X
        // (left), the menu button B or Y, the grip the hand trigger, the touchpad the thumbstick (touched
        // while its position is not zero), the trigger the index trigger; pressed from half way.
        string Hand => OpenVR.Hand(index);
        float Value(string name) => Hand == null ? 0f : StandIn.Engine.Read(StandIn.Engine.frameVRControls, Hand + name);
        Vector3 Vector(string name) => new Vector3(Value(name + "X"), Value(name + "Y"), Value(name + "Z"));
        string Control(EVRButtonId id)
        {
            switch (id)
            {
                case EVRButtonId.k_EButton_System: return "System";
                case EVRButtonId.k_EButton_ApplicationMenu: return Hand == "L" ? "Y" : "B";
                case EVRButtonId.k_EButton_Grip: return "HandTrigger";
                case EVRButtonId.k_EButton_A: return Hand == "L" ? "X" : "A";
                case EVRButtonId.k_EButton_SteamVR_Touchpad: return "Thumbstick";
                case EVRButtonId.k_EButton_SteamVR_Trigger: return "IndexTrigger";
            }
            return null;
        }
        float Button(EVRButtonId id)
        {
            string name = Control(id);
            if (name == null || Hand == null) return 0f;
            // The face buttons have no hand prefix.
            return name.Length == 1 ? StandIn.Engine.Read(StandIn.Engine.frameVRControls, name) : Value(name);
        }

        public bool GetPress(ulong buttonMask)
        {
            for (int i = 0; i < 64; i++)
                if ((buttonMask & (1UL << i)) != 0 && GetPress((EVRButtonId)i)) return true;
            return false;
        }
        public bool GetPress(EVRButtonId buttonId) => Button(buttonId) >= 0.5f;
        public bool GetTouch(ulong buttonMask)
        {
            for (int i = 0; i < 64; i++)
                if ((buttonMask & (1UL << i)) != 0 && GetTouch((EVRButtonId)i)) return true;
            return false;
        }
        public bool GetTouch(EVRButtonId buttonId) => GetPress(buttonId) || buttonId == EVRButtonId.k_EButton_SteamVR_Touchpad && GetAxis(buttonId) != Vector2.zero
            || buttonId == EVRButtonId.k_EButton_SteamVR_Trigger && Button(buttonId) > 0f;
        // The touchpad's position, the trigger's pull, or (Axis2) the grip's.
        public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0)
        {
            switch (buttonId)
            {
                case EVRButtonId.k_EButton_SteamVR_Touchpad: return new Vector2(Value("ThumbstickX"), Value("ThumbstickY"));
                case EVRButtonId.k_EButton_SteamVR_Trigger: return new Vector2(Value("IndexTrigger"), 0f);
                case EVRButtonId.k_EButton_Axis2: return new Vector2(Value("HandTrigger"), 0f);
            }
            return Vector2.zero;
        }
        public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) { }
    }

    public static Device Input(int deviceIndex) => new Device((uint)deviceIndex);

}
