/*
 * Makes tab buttons act as a radio group. One static selectedTab is shared by all of them.
 * Selecting a tab deselects the previous one, then recolors this button and its title and toggles
 * its two panels.
 */
using UnityEngine;
using UnityEngine.UI;
using TMPro;

public class TabButton : MonoBehaviour
{
    /// <summary>
    /// Awake sets this from any tab marked isSelected, so if several are marked, the last one to
    /// wake wins.
    /// </summary>
    private static TabButton selectedTab;

    public bool isSelected;
    [SerializeField] private GameObject leftPanel;
    [SerializeField] private GameObject rightPanel;

    private Button button;
    private TextMeshProUGUI title;

    private ColorBlock selectedColorBlock;
    private ColorBlock disabledColorBlock;

    private Color selectedTextColor;
    private Color disabledTextColor;

    void Awake()
    {
        button = GetComponent<Button>();
        title = GetComponentInChildren<TextMeshProUGUI>();

        if (isSelected) {
            selectedTab = this;
        }

        selectedColorBlock = button.colors;
        disabledColorBlock = button.colors;
        // The unselected look uses the button's disabled color as its normal color, and the button
        // stays interactable.
        disabledColorBlock.normalColor = button.colors.disabledColor;

        selectedTextColor = title.color;
        disabledTextColor = title.color;
        disabledTextColor.a = 0.3f;

        button.colors = isSelected ? selectedColorBlock : disabledColorBlock;
        title.color = isSelected ? selectedTextColor : disabledTextColor;
    }

    public void Clicked() {
        SetSelected(true);
    }

    public void SetSelected(bool selected) {
        // Returning early skips the recoloring and panel changes when the state is unchanged.
        if (isSelected == selected) {
            return;
        }
        if (selected)
        {
            if (selectedTab)
            {
                selectedTab.SetSelected(false);
            }
            selectedTab = this;
        }
        isSelected = selected;
        button.colors = selected ? selectedColorBlock : disabledColorBlock;
        title.color = selected ? selectedTextColor : disabledTextColor;
        leftPanel.SetActive(selected);
        rightPanel.SetActive(selected);
    }
}
