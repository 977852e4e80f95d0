// Stand-in for Unity's UnityEngine.XR namespace (Unity engine, not available here): no headset present – XR is off and devices report nothing.
namespace UnityEngine.XR
{
    public static class XRSettings
    {
        static bool enabledFlag;
        static XRSettings() { StandIn.Engine.Resetting += () => { enabledFlag = false; eyeTextureResolutionScale = 1f; }; }

        // Without a headset XR cannot be turned on.
        public static bool enabled { get => enabledFlag && isDeviceActive; set => enabledFlag = value; }
        public static bool isDeviceActive => false;
        public static string loadedDeviceName => "";
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor(0, 0, RenderTextureFormat.ARGB32, 0);
        public static float eyeTextureResolutionScale { get; set; } = 1f;
    }

    public static class XRDevice
    {
        public static float refreshRate => 0f;
    }
}
