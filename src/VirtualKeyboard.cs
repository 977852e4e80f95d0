/*
 * Provides an in-world keyboard for VR. VirtualKeyboard polls the EventSystem selection each
 * frame, keeps the selected InputFieldSelectable in the static InputField and shows its key
 * container while one is focused. Each VirtualKey handles its own pointer events, edits that field
 * directly and calls back into its keyboard for sound and the shift state.
 */
using System.Collections.Generic;
using UnityEngine;

public class VirtualKey : MonoBehaviour, UnityEngine.EventSystems.IPointerDownHandler, UnityEngine.EventSystems.IPointerEnterHandler
{
    // Placed on each key, so it works even if clicked outside, rather than just clicking on the buttons

    public TMPro.TextMeshProUGUI label;
    /// <summary>
    /// Assigned by VirtualKeyboard.Awake, not in the inspector.
    /// </summary>
    [System.NonSerialized] public VirtualKeyboard virtualKeyboard;

    public void OnPointerDown(UnityEngine.EventSystems.PointerEventData eventData)
    {
        VirtualKeyboard.InputField.ActivateInputField();

        if (label == null) { return; } // Avoid errors for things that don't have text, such as the extra spacebars on the sides
        if (label.text.Length == 1) // Text is single character, e.g., A-Z and 0-9
        {
            VirtualKeyboard.InputField.InputText(label.text);
        }
        else if (label.text == "Backspace")
        {
            VirtualKeyboard.InputField.Backspace();
        }
        else if (label.text == "Clear")
        {
            VirtualKeyboard.InputField.text = string.Empty;
        }
        else if (label.text.ToLower() == "shift")
        {
            virtualKeyboard.ToggleCapslock();
        }
        // Every labelled key plays the click sound, even one that matches no case, with larger
        // vibration arguments than hover.
        virtualKeyboard.PlayClip(true);
        VibrationManager.VibrateActiveHand(0.3f, 50);
    }

    public void OnPointerEnter(UnityEngine.EventSystems.PointerEventData eventData)
    {
        virtualKeyboard.PlayClip(false);
        VibrationManager.VibrateActiveHand(0.05f, 7);
    }
}

public class VirtualKeyboard : MonoBehaviour
{
    /// <summary>
    /// Static so each VirtualKey can reach the focused field; it is null when the selection has no
    /// InputFieldSelectable.
    /// </summary>
    public static InputFieldSelectable InputField;

    [SerializeField]
    private GameObject container;
    [SerializeField]
    private AudioSource audioSource;
    [SerializeField]
    private AudioClip keyHover;
    [SerializeField]
    private AudioClip keyClick;

    private List<VirtualKey> virtualKeys;
    /// <summary>
    /// Starts at -1 so the hide delay has already passed on the first frames.
    /// </summary>
    private float lastUnfocusTime = -1f;
    private bool isCapslockOn = false;

    private GameObject lastSelectedObject;


    private void Awake()
    {
        if (!PlayerVRSetup.VREnabled)
        {
            Destroy(gameObject);
            return;
        }
        // Only keys active under the container right now are collected, so the container must be
        // active in the scene until this runs.
        virtualKeys = new List<VirtualKey>(container.GetComponentsInChildren<VirtualKey>());
        foreach (VirtualKey virtualKey in virtualKeys)
        {
            virtualKey.virtualKeyboard = this;
        }
        container.SetActive(false);
    }

    private void OnDisable()
    {
        if (container.activeSelf)
        {
            InputField = null;
            lastSelectedObject = null;
            UnityEngine.EventSystems.EventSystem.current?.SetSelectedGameObject(null);
            container.SetActive(false);
        }
    }

    private void Update()
    {
        if (lastSelectedObject != UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject)
        {
            lastSelectedObject = UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject;
            // A cleared selection or a selection without an input field leaves InputField null and
            // records the unfocus time.
            InputField = lastSelectedObject?.GetComponent<InputFieldSelectable>();
            if (!InputField)
            {
                lastUnfocusTime = Time.realtimeSinceStartup;
            }
        }

        // Example: if the selection leaves field A at 5.0 s and reaches field B at 5.1 s, the keys
        // stay up; with no field they hide once more than 0.2 s has passed.
        if ((bool)InputField != container.activeSelf)
        {
            if (InputField)
            {
                container.SetActive(true);
            }
            else if (Time.realtimeSinceStartup - lastUnfocusTime > 0.2f) {
                // A slight delay to avoid disabling the virtual keyboard when switching inputfields
                container.SetActive(false);
            }
        }
    }

    public void ToggleCapslock()
    {
        // This toggles all keys using only caps/lowercase and all their characters up or down respectively
        isCapslockOn = !isCapslockOn;

        foreach (VirtualKey virtualKey in virtualKeys)
        {
            if (virtualKey.label?.text.Length == 1) // Necessary for non letters, which have two characters
            {
                // ToUpper and ToLower leave digits unchanged.
                virtualKey.label.text = isCapslockOn ? virtualKey.label.text.ToUpper() : virtualKey.label.text.ToLower();
            }
            else if (virtualKey.label?.text.ToLower() == "shift")
            {
                virtualKey.label.text = isCapslockOn ? "SHIFT" : "Shift";
            }
        }
    }

    public void PlayClip(bool click) {
        audioSource.PlayOneShot(click ? keyClick : keyHover);
    }
}
