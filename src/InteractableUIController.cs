using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

// Greys out a control and the texts and images inside it while it cannot be used.
public class InteractableUIController : MonoBehaviour
{
    [Range(0f, 1f)]
    public float disabledAlpha = 0.3f;

    readonly Dictionary<Graphic, float> originalAlpha = new Dictionary<Graphic, float>();
    bool interactable = true;

    public void SetInteractable(bool interactable)
    {
        UnityEngine.UI.Selectable selectable = GetComponent<UnityEngine.UI.Selectable>();
        if (selectable != null)
        {
            selectable.interactable = interactable;
        }

        if (this.interactable == interactable)
        {
            return;
        }
        this.interactable = interactable;

        foreach (Graphic graphic in GetComponentsInChildren<Graphic>(true))
        {
            // The control's own background is tinted by the Selectable itself.
            if (selectable != null && graphic == selectable.targetGraphic)
            {
                continue;
            }
            if (!originalAlpha.ContainsKey(graphic))
            {
                originalAlpha[graphic] = graphic.color.a;
            }

            Color color = graphic.color;
            color.a = interactable ? originalAlpha[graphic] : originalAlpha[graphic] * disabledAlpha;
            graphic.color = color;
        }
    }
}
