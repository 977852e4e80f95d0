// Stand-in for Unity's UnityEngine.XR namespace (Unity engine, not available here): no headset present – XR is off, devices report nothing and tracking stays at the origin.
using System;
using System.Collections.Generic;

namespace UnityEngine.XR
{
    public enum XRNode { LeftEye = 0, RightEye = 1, CenterEye = 2, Head = 3, LeftHand = 4, RightHand = 5, GameController = 6, TrackingReference = 7, HardwareTracker = 8 }
    public enum TrackingSpaceType { Stationary, RoomScale }
    public enum UserPresenceState { Unsupported = -1, NotPresent = 0, Present = 1, Unknown = 2 }
    public enum GameViewRenderMode { None, LeftEye, RightEye, BothEyes, OcclusionMesh }

    public static class XRSettings
    {
        static bool enabledFlag;
        static XRSettings() { StandIn.Engine.Resetting += () => { enabledFlag = false; eyeTextureResolutionScale = 1f; renderViewportScale = 1f; showDeviceView = true; }; }

        // Without a headset XR cannot be turned on.
        public static bool enabled { get => enabledFlag && isDeviceActive; set => enabledFlag = value; }
        public static bool isDeviceActive => false;
        public static string loadedDeviceName => "";
        public static string[] supportedDevices => new string[0];
        public static void LoadDeviceByName(string deviceName) { }
        public static void LoadDeviceByName(string[] prioritizedDeviceNameList) { }
        public static RenderTextureDescriptor eyeTextureDesc => new RenderTextureDescriptor(0, 0, RenderTextureFormat.ARGB32, 0);
        public static int eyeTextureWidth => 0;
        public static int eyeTextureHeight => 0;
        public static float eyeTextureResolutionScale { get; set; } = 1f;
        public static float renderViewportScale { get; set; } = 1f;
        public static bool showDeviceView { get; set; } = true;
        public static GameViewRenderMode gameViewRenderMode { get; set; } = GameViewRenderMode.LeftEye;
        public static bool useOcclusionMesh { get; set; } = true;
        public static float occlusionMaskScale { get; set; } = 1f;
        public static int stereoRenderingMode => 0;
    }

    public static class XRDevice
    {
        public static bool isPresent => false;
        public static string model => "";
        public static float refreshRate => 0f;
        public static UserPresenceState userPresence => UserPresenceState.Unsupported;
        public static float fovZoomFactor { get; set; } = 1f;
        public static IntPtr GetNativePtr() => IntPtr.Zero;
        public static TrackingSpaceType GetTrackingSpaceType() => TrackingSpaceType.Stationary;
        public static bool SetTrackingSpaceType(TrackingSpaceType trackingSpaceType) => false;
#pragma warning disable CS0067
        public static event Action<string> deviceLoaded;
#pragma warning restore CS0067
    }

    public partial struct XRNodeState
    {
        public XRNode nodeType { get; set; }
        public ulong uniqueID { get; set; }
        public bool tracked { get; set; }
        public bool TryGetPosition(out Vector3 position) { position = Vector3.zero; return false; }
        public bool TryGetRotation(out Quaternion rotation) { rotation = Quaternion.identity; return false; }
        public bool TryGetVelocity(out Vector3 velocity) { velocity = Vector3.zero; return false; }
        public bool TryGetAngularVelocity(out Vector3 angularVelocity) { angularVelocity = Vector3.zero; return false; }
    }

    public static class InputTracking
    {
        public static bool disablePositionalTracking { get; set; }
        public static Vector3 GetLocalPosition(XRNode node) => Vector3.zero;
        public static Quaternion GetLocalRotation(XRNode node) => Quaternion.identity;
        public static void Recenter() { }
        public static string GetNodeName(ulong uniqueId) => "";
        public static void GetNodeStates(List<XRNodeState> nodeStates) => nodeStates.Clear();
#pragma warning disable CS0067
        public static event Action<XRNodeState> trackingAcquired, trackingLost, nodeAdded, nodeRemoved;
#pragma warning restore CS0067
    }
}
