/*
 * Holds a label's background image and title texts; LabelType tells generic system labels from
 * cartridge labels.
 */
using TMPro;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

public class LabelTextRenderer : MonoBehaviour
{
    public enum LabelType
    {
        GenericSystem,
        GenericCart
    }

    public Image background;
    public List<TextMeshProUGUI> titles;
}
