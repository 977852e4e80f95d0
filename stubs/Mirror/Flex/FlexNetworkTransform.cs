// Stand-in for the Flex network transform for Mirror (FlexNetworkTransform, an add-on not available here): a NetworkBehaviour that holds its target and the project-added isGrabbed flag; nothing is sent.
using Mirror;
using UnityEngine;

public partial class FlexNetworkTransform : NetworkBehaviour
{
    // The transform to synchronise: this object's own until one is assigned (null may be assigned).
    [SerializeField] Transform targetTransform;
    [SerializeField] bool targetAssigned;
    // Added by the project: set while a player holds the object.
    public bool isGrabbed;

    public Transform TargetTransform
    {
        get => targetAssigned ? targetTransform : transform;
        set { targetTransform = value; targetAssigned = true; }
    }
}
