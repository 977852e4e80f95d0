// Stand-in for the SteamVR 1.x Unity plugin's global classes SteamVR, SteamVR_Utils and SteamVR_Controller (Valve plugin, not available here): no headset, so SteamVR.instance is null and controllers report nothing.
using UnityEngine;
using Valve.VR;

public partial class SteamVR
{
    public static bool active => false;
    public static SteamVR instance => null;

    public CVRCompositor compositor { get; private set; }
    public string hmd_ModelNumber => GetStringProperty(ETrackedDeviceProperty.Prop_ModelNumber_String);

    SteamVR() { }

    public string GetStringProperty(ETrackedDeviceProperty prop, uint deviceId = OpenVR.k_unTrackedDeviceIndex_Hmd)
        => ETrackedPropertyError.TrackedProp_InvalidDevice.ToString();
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
        public bool valid => false;
        public bool connected => false;
        public SteamVR_Utils.RigidTransform transform => SteamVR_Utils.RigidTransform.identity;
        public Vector3 velocity => Vector3.zero;
        public Vector3 angularVelocity => Vector3.zero;

        public Device(uint i) { index = i; }

        public bool GetPress(ulong buttonMask) => false;
        public bool GetPress(EVRButtonId buttonId) => false;
        public bool GetTouch(ulong buttonMask) => false;
        public bool GetTouch(EVRButtonId buttonId) => false;
        public Vector2 GetAxis(EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) => Vector2.zero;
        public void TriggerHapticPulse(ushort durationMicroSec = 500, EVRButtonId buttonId = EVRButtonId.k_EButton_Axis0) { }
    }

    public static Device Input(int deviceIndex) => new Device((uint)deviceIndex);

}
