// Stand-in for the Flex network transform for Mirror (FlexNetworkTransform, an add-on not available here): a NetworkBehaviour whose owner sends its target's pose (world position and rotation, scale) when it changes, and the others take it; it holds the project-added isGrabbed flag.
using Mirror;
using UnityEngine;

public partial class FlexNetworkTransform : NetworkBehaviour, IOwnerState
{
    // The transform to synchronise: this object's own until one is assigned (null may be assigned).
    [SerializeField] Transform targetTransform;
    [SerializeField] bool targetAssigned;
    // Added by the project: set while a player holds the object; a held object keeps its own pose.
    public bool isGrabbed;
    Vector3 sentPosition, sentScale;
    Quaternion sentRotation;
    bool sent;

    public Transform TargetTransform
    {
        get => targetAssigned ? targetTransform : transform;
        set { targetTransform = value; targetAssigned = true; }
    }

    void LateUpdate()
    {
        Transform target = TargetTransform;
        if (target == null || !OwnerState.IsOwner(this)) return;
        if (sent && target.position == sentPosition && target.rotation == sentRotation && target.localScale == sentScale) return;
        sent = true;
        NetworkWriter message = OwnerState.Message(this);
        message.Write(sentPosition = target.position);
        message.Write(sentRotation = target.rotation);
        message.Write(sentScale = target.localScale);
        OwnerState.Send(this, message);
    }

    void IOwnerState.Apply(NetworkReader reader)
    {
        Vector3 position = reader.Read<Vector3>();
        Quaternion rotation = reader.Read<Quaternion>();
        Vector3 scale = reader.Read<Vector3>();
        Transform target = TargetTransform;
        if (!enabled || target == null || isGrabbed) return;
        target.position = position;
        target.rotation = rotation;
        target.localScale = scale;
    }
}
