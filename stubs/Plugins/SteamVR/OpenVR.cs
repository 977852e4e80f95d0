// Stand-in for Valve.VR (the OpenVR C# API shipped with the SteamVR plugin, not available here): no runtime, so OpenVR.System and OpenVR.Compositor are null, unless the driver has loaded the OpenVR headset (StandIn.Engine.VRDevice).
namespace Valve.VR
{
    public static partial class OpenVR
    {
        public const uint k_unTrackedDeviceIndex_Hmd = 0;
        public const uint k_unTrackedDeviceIndexInvalid = 0xFFFFFFFF;

        // The runtime is up while the driver has loaded the OpenVR headset (StandIn.Engine.VRDevice).
        static readonly CVRSystem system = new CVRSystem();
        static readonly CVRCompositor compositor = new CVRCompositor();
        public static CVRSystem System => StandIn.Engine.VRDevice == "OpenVR" ? system : null;
        public static CVRCompositor Compositor => StandIn.Engine.VRDevice == "OpenVR" ? compositor : null;

        // The driver's controllers (StandIn.Engine.VRControllers) are devices 1 (left hand) and 2 (right
        // hand); the hand's prefix in StandIn.Engine.VRControls, or null.
        internal static string Hand(uint deviceIndex) =>
            System == null || StandIn.Engine.VRControllers == null ? null : deviceIndex == 1 ? "L" : deviceIndex == 2 ? "R" : null;
    }

    public partial class CVRSystem
    {
        internal CVRSystem() { }

        /// <summary>
        /// The roles map to fixed indices, left hand 1 and right hand 2, and any other role, or any
        /// hand while OpenVR.Hand gives null, yields the invalid index; the runtime reports the
        /// index it assigned.
        /// </summary>
        public uint GetTrackedDeviceIndexForControllerRole(ETrackedControllerRole unDeviceType)
        {
            uint index = unDeviceType == ETrackedControllerRole.LeftHand ? 1u : unDeviceType == ETrackedControllerRole.RightHand ? 2u : OpenVR.k_unTrackedDeviceIndexInvalid;
            return OpenVR.Hand(index) != null ? index : OpenVR.k_unTrackedDeviceIndexInvalid;
        }
    }

    public partial class CVRCompositor
    {
        internal CVRCompositor() { }

        // The controller's pose from the driver, right-handed as OpenVR gives it.
        public EVRCompositorError GetLastPoseForTrackedDeviceIndex(uint unDeviceIndex, ref TrackedDevicePose_t pOutputPose, ref TrackedDevicePose_t pOutputGamePose)
        {
            string hand = OpenVR.Hand(unDeviceIndex);
            if (hand == null) return EVRCompositorError.IndexOutOfRange;
            System.Func<string, float> v = name => StandIn.Engine.Read(StandIn.Engine.frameVRControls, hand + name);
            var rot = UnityEngine.Quaternion.Euler(v("RotationX"), v("RotationY"), v("RotationZ"));
            UnityEngine.Vector3 r = rot * UnityEngine.Vector3.right, u = rot * UnityEngine.Vector3.up, f = rot * UnityEngine.Vector3.forward;
            // The rotation columns hold the rotated right, up and negated forward axes, and the z
            // row and the position's z are negated. For an identity rotation this gives an
            // identity rotation block, and a position z of 2 becomes -2.
            var m = new HmdMatrix34_t
            {
                m0 = r.x, m1 = u.x, m2 = -f.x, m3 = v("PositionX"),
                m4 = r.y, m5 = u.y, m6 = -f.y, m7 = v("PositionY"),
                m8 = -r.z, m9 = -u.z, m10 = f.z, m11 = -v("PositionZ"),
            };
            pOutputPose.mDeviceToAbsoluteTracking = m;
            pOutputGamePose.mDeviceToAbsoluteTracking = m;
            return EVRCompositorError.None;
        }
    }

    public partial struct HmdMatrix34_t
    {
        public float m0, m1, m2, m3;
        public float m4, m5, m6, m7;
        public float m8, m9, m10, m11;
    }

    public partial struct TrackedDevicePose_t
    {
        public HmdMatrix34_t mDeviceToAbsoluteTracking;
    }


    public enum EVRCompositorError
    {
        None = 0,
        RequestFailed = 1,
        IncompatibleVersion = 100,
        DoNotHaveFocus = 101,
        InvalidTexture = 102,
        IsNotSceneApplication = 103,
        TextureIsOnWrongDevice = 104,
        TextureUsesUnsupportedFormat = 105,
        SharedTexturesNotSupported = 106,
        IndexOutOfRange = 107,
        AlreadySubmitted = 108,
    }

    public enum ETrackedControllerRole
    {
        Invalid = 0,
        LeftHand = 1,
        RightHand = 2,
        OptOut = 3,
    }


    public enum EVRButtonId
    {
        k_EButton_System = 0,
        k_EButton_ApplicationMenu = 1,
        k_EButton_Grip = 2,
        k_EButton_DPad_Left = 3,
        k_EButton_DPad_Up = 4,
        k_EButton_DPad_Right = 5,
        k_EButton_DPad_Down = 6,
        k_EButton_A = 7,
        k_EButton_Axis0 = 32,
        k_EButton_Axis1 = 33,
        k_EButton_Axis2 = 34,
        k_EButton_Axis3 = 35,
        k_EButton_Axis4 = 36,
        k_EButton_SteamVR_Touchpad = 32,
        k_EButton_SteamVR_Trigger = 33,
    }

    public enum ETrackedPropertyError
    {
        TrackedProp_Success = 0,
        TrackedProp_WrongDataType = 1,
        TrackedProp_WrongDeviceClass = 2,
        TrackedProp_BufferTooSmall = 3,
        TrackedProp_UnknownProperty = 4,
        TrackedProp_InvalidDevice = 5,
        TrackedProp_CouldNotContactServer = 6,
        TrackedProp_ValueNotProvidedByDevice = 7,
    }

    public enum ETrackedDeviceProperty
    {
        Prop_Invalid = 0,
        Prop_TrackingSystemName_String = 1000,
        Prop_ModelNumber_String = 1001,
        Prop_SerialNumber_String = 1002,
        Prop_RenderModelName_String = 1003,
        Prop_ManufacturerName_String = 1005,
        Prop_DriverVersion_String = 1031,
        Prop_ResourceRoot_String = 1035,
        Prop_RegisteredDeviceType_String = 1036,
        Prop_InputProfilePath_String = 1037,
        Prop_DriverProvidedChaperonePath_String = 2048,
        Prop_NamedIconPathControllerLeftDeviceOff_String = 2051,
        Prop_NamedIconPathControllerRightDeviceOff_String = 2052,
        Prop_NamedIconPathTrackingReferenceDeviceOff_String = 2053,
        Prop_AttachedDeviceId_String = 3000,
        Prop_ModeLabel_String = 4006,
        Prop_IconPathName_String = 5000,
        Prop_UserConfigPath_String = 6000,
        Prop_InstallPath_String = 6001,
        Prop_ControllerType_String = 7000,
    }
}
