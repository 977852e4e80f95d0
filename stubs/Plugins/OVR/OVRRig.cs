// Stand-in for the Oculus Integration's OVRCameraRig, OVRManager, OVRTracker, OVRPose, OVRPlugin and the OVR namespace (Oculus plugin, not available here): no headset, no trackers, no display rates.
using System;
using UnityEngine;

public partial class OVRCameraRig : MonoBehaviour
{
    public event Action<OVRCameraRig> UpdatedAnchors;

    // The rig updates its tracking anchors once a frame, then tells its listeners.
    void Update() => UpdatedAnchors?.Invoke(this);
}

public partial class OVRManager : MonoBehaviour
{
    public static OVRManager instance { get; private set; }
    public static OVRTracker tracker { get; } = new OVRTracker();

    void Awake()
    {
        if (instance == null) instance = this;
    }

    void OnDestroy()
    {
        if (instance == this) instance = null;
    }
}

public partial struct OVRPose
{
    public Vector3 position;
    public Quaternion orientation;

    public static OVRPose identity => new OVRPose { position = Vector3.zero, orientation = Quaternion.identity };
}

public partial class OVRTracker
{
    public partial struct Frustum
    {
        public Vector2 fov;
    }

    public bool isPresent => false;
    public int count => 0;

    public bool GetPresent(int tracker = 0) => false;
    public bool GetPoseValid(int tracker = 0) => false;
    public OVRPose GetPose(int tracker = 0) => OVRPose.identity;
    public Frustum GetFrustum(int tracker = 0) => default;
}

public static partial class OVRPlugin
{
    public static float[] systemDisplayFrequenciesAvailable => new float[0];
}

namespace OVR
{
    // src/NetworkPlayer.cs imports this namespace; a namespace exists in an assembly only through a type.
    public static partial class OVRNamespace { }
}
