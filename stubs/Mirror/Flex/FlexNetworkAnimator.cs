// Stand-in for the Flex network animator for Mirror (FlexNetworkAnimator, an add-on not available here): a NetworkBehaviour that holds the Animator it would synchronise; nothing is sent.
using Mirror;
using UnityEngine;

public partial class FlexNetworkAnimator : NetworkBehaviour
{
    public Animator animator;
}
