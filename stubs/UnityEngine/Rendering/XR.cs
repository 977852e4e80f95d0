// Stand-in for Unity's UnityEngine.XR namespace (Unity engine, not available here): no headset present unless the driver loads one (StandIn.Engine.VRDevice).
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static bool enabledFlag = true;
        static XRSettings() { StandIn.Engine.Resetting += () => { enabledFlag = true; eyeTextureResolutionScale = 1f; }; }

        // XR is on from the start when the driver has loaded a headset (StandIn.Engine.VRDevice); without
        // one it cannot be turned on.
        public static bool enabled { get => enabledFlag && isDeviceActive; set => enabledFlag = value; }
        public static bool isDeviceActive => StandIn.Engine.VRDevice != null;
        public static string loadedDeviceName => StandIn.Engine.VRDevice ?? "";
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor(0, 0, RenderTextureFormat.ARGB32, 0);
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }

    public static class XRDevice
    {
        public static float refreshRate => 0f;
    }
}
