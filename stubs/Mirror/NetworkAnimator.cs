// Stand-in for Mirror's NetworkAnimator (networking package, not available here): holds the Animator it would synchronise; SetTrigger sets it on that Animator.
using UnityEngine;

namespace Mirror
{
    public partial class NetworkAnimator : NetworkBehaviour
    {
        public Animator animator;

        public void SetTrigger(string triggerName)
        {
            if (animator != null) animator.SetTrigger(triggerName);
        }
    }
}
