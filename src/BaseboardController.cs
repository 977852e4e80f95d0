using System.Collections.Generic;
using UnityEngine;

// Sits on the room's baseboards; the "hide baseboard" setting shows or hides all of them.
public class BaseboardController : MonoBehaviour
{
    static readonly List<BaseboardController> baseboards = new List<BaseboardController>();

    void Awake()
    {
        baseboards.Add(this);
        Apply(Settings.HideBaseboard);
    }

    void OnDestroy()
    {
        baseboards.Remove(this);
    }

    public static void SetHidden(bool hidden)
    {
        foreach (BaseboardController baseboard in baseboards)
        {
            baseboard.Apply(hidden);
        }
    }

    void Apply(bool hidden)
    {
        foreach (Renderer renderer in GetComponentsInChildren<Renderer>(true))
        {
            renderer.enabled = !hidden;
        }
    }
}
