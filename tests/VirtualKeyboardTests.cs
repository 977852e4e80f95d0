using System.Collections.Generic;
using StandIn;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;
using static GameTest;

// Job 16: the virtual keyboard in VR.
public class VirtualKeyboardTests : GameTest
{
    [Fact]
    public void TypesIntoTheFocusedFieldAndClosesAfterIt()
    {
        KeyboardScene scene = null;
        VRScene.Start("Oculus", scene: () => scene = KeyboardScene.Build("h", "i", "1", "Shift", "Backspace", "Clear", null));
        Assert.False(scene.Container.activeSelf);

        // Pressing the field focuses it, and the keyboard opens.
        KeyboardScene.Press(scene.Field.gameObject);
        Engine.Frame();
        Assert.True(scene.Container.activeSelf);

        KeyboardScene.Press(scene.Keys["h"]);
        KeyboardScene.Press(scene.Keys["i"]);
        KeyboardScene.Press(scene.Keys["1"]);
        Assert.Equal("hi1", scene.Field.text);

        // Shift turns the letters to capitals (and itself to SHIFT) until it is pressed again.
        KeyboardScene.Press(scene.Keys["Shift"]);
        Assert.Equal("H", KeyboardScene.Label(scene.Keys["h"]));
        Assert.Equal("SHIFT", KeyboardScene.Label(scene.Keys["Shift"]));
        KeyboardScene.Press(scene.Keys["h"]);
        KeyboardScene.Press(scene.Keys["Shift"]);
        KeyboardScene.Press(scene.Keys["i"]);
        Assert.Equal("hi1Hi", scene.Field.text);
        KeyboardScene.Press(scene.Keys["Backspace"]);
        Assert.Equal("hi1H", scene.Field.text);
        KeyboardScene.Press(scene.Keys[""]);
        Assert.Equal("hi1H", scene.Field.text);
        Engine.Frame();
        Assert.True(scene.Field.isFocused);
        KeyboardScene.Press(scene.Keys["Clear"]);
        Assert.Equal("", scene.Field.text);
        Engine.Frame();

        // Pressing another control takes the focus: the keyboard stays a moment, then closes.
        KeyboardScene.Press(scene.Done);
        Engine.RunFor(0.05f);
        Assert.True(scene.Container.activeSelf);
        Engine.RunFor(0.2f);
        Assert.False(scene.Container.activeSelf);
        Assert.Null(VirtualKeyboard.InputField);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// Test-only scene building: the UI scene's event system with the VR input module and its event
// camera, and a world-space canvas in front of the player with a text field, a button and the VR
// keyboard with its keys in a row.
class KeyboardScene
{
    // How the right controller is held: turned a little, as a hand is.
    static readonly Vector3 Turned = new Vector3(0f, 10f, 0f);

    public InputFieldSelectable Field;
    public GameObject Container, Done;
    public readonly Dictionary<string, GameObject> Keys = new Dictionary<string, GameObject>();

    // A null label makes a key without text (the extra spacebars), found under "".
    public static KeyboardScene Build(params string[] labels)
    {
        var scene = new KeyboardScene();
        var events = new GameObject("EventSystem");
        events.SetActive(false);
        events.AddComponent<EventSystem>();
        var eventCamera = new GameObject("EventCamera").AddComponent<Camera>();
        eventCamera.enabled = false;
        events.AddComponent<VRInputModule>().eventCamera = eventCamera;
        events.SetActive(true);

        var canvas = new GameObject("Canvas", typeof(RectTransform));
        canvas.SetActive(false);
        canvas.transform.position = new Vector3(0f, 1.2f, 1f);
        canvas.transform.localScale = Vector3.one * 0.001f;
        Canvas ui = canvas.AddComponent<Canvas>();
        ui.renderMode = RenderMode.WorldSpace;
        ui.worldCamera = eventCamera;
        scene.Field = Child(canvas, "NameField", typeof(Image), typeof(InputFieldSelectable)).GetComponent<InputFieldSelectable>();
        scene.Field.GetComponent<RectTransform>().anchoredPosition = new Vector2(0f, 200f);
        scene.Done = Child(canvas, "Done", typeof(Image), typeof(Button));
        scene.Done.GetComponent<RectTransform>().anchoredPosition = new Vector2(200f, 200f);

        var keyboard = Child(canvas, "VirtualKeyboard");
        scene.Container = Child(keyboard, "Keys");
        float x = 0f;
        foreach (string text in labels)
        {
            var key = Child(scene.Container, "Key " + text, typeof(Image));
            key.GetComponent<RectTransform>().anchoredPosition = new Vector2(x += 120f, 0f);
            TextMeshProUGUI label = null;
            if (text != null)
            {
                label = Child(key, "Label").AddComponent<TextMeshProUGUI>();
                label.text = text;
            }
            key.AddComponent<VirtualKey>().label = label;
            scene.Keys[text ?? ""] = key;
        }
        Set(keyboard.AddComponent<VirtualKeyboard>(), ("container", scene.Container), ("audioSource", keyboard.AddComponent<AudioSource>()),
            ("keyHover", new AudioClip()), ("keyClick", new AudioClip()));
        canvas.SetActive(true);
        return scene;
    }

    // Holds the right controller so that its pointer's ray meets the target, then pulls and lets go of
    // the trigger.
    public static void Press(GameObject target)
    {
        Transform tracking = PlayerController.preTransform;
        Vector3 hand = target.transform.position - tracking.rotation * Quaternion.Euler(Turned) * Vector3.forward * 0.4f;
        VRScene.Pose("R", tracking.InverseTransformPoint(hand), Turned);
        Engine.RunFor(0.05f);
        Engine.VRControls["RIndexTrigger"] = 1f;
        Engine.Frame();
        Engine.VRControls["RIndexTrigger"] = 0f;
        Engine.Frame();
    }

    public static string Label(GameObject key) => key.GetComponent<VirtualKey>().label.text;
}
