// Stand-in for the Flex network animator for Mirror (FlexNetworkAnimator, an add-on not available here): a NetworkBehaviour whose owner sends the parameters of its Animator that changed, and the others set them.
using System.Collections.Generic;
using System.Linq;
using Mirror;
using UnityEngine;

public partial class FlexNetworkAnimator : NetworkBehaviour, IOwnerState
{
    public Animator animator;
    readonly Dictionary<string, float> sent = new Dictionary<string, float>();

    float Value(AnimatorControllerParameter p)
        => p.type == AnimatorControllerParameterType.Float ? animator.GetFloat(p.name) : p.type == AnimatorControllerParameterType.Int ? animator.GetInteger(p.name) : animator.GetBool(p.name) ? 1f : 0f;

    void LateUpdate()
    {
        if (animator == null || !OwnerState.IsOwner(this)) return;
        var changed = animator.parameters.Where(p => !sent.TryGetValue(p.name, out float v) || v != Value(p)).ToArray();
        if (changed.Length == 0) return;
        NetworkWriter message = OwnerState.Message(this);
        message.Write(changed.Length);
        foreach (AnimatorControllerParameter p in changed)
        {
            message.Write(p.name);
            message.Write(p.type);
            message.Write(sent[p.name] = Value(p));
        }
        OwnerState.Send(this, message);
    }

    void IOwnerState.Apply(NetworkReader reader)
    {
        int count = reader.Read<int>();
        for (int i = 0; i < count; i++)
        {
            string name = reader.Read<string>();
            var type = reader.Read<AnimatorControllerParameterType>();
            float value = reader.Read<float>();
            if (!enabled || animator == null) continue;
            if (type == AnimatorControllerParameterType.Float) animator.SetFloat(name, value);
            else if (type == AnimatorControllerParameterType.Int) animator.SetInteger(name, (int)value);
            else if (type == AnimatorControllerParameterType.Bool) animator.SetBool(name, value != 0f);
            else if (value != 0f) animator.SetTrigger(name);
            else animator.ResetTrigger(name);
        }
    }
}
