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
        VRScene.Start("Oculus", scene: () =>
        {
            VRScene.BuildHands();
            scene = KeyboardScene.Build("h", "i", "1", "Shift", "Backspace", "Clear", null);
        });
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

        // With nothing focused the keyboard stays a moment, then closes.
        EventSystem.current.SetSelectedGameObject(null);
        Engine.RunFor(0.1f);
        Assert.True(scene.Container.activeSelf);
        Engine.RunFor(0.2f);
        Assert.False(scene.Container.activeSelf);
        Assert.Null(VirtualKeyboard.InputField);
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// Test-only scene building: the UI scene's event system with the VR input module, a text field and the
// VR keyboard with its keys.
class KeyboardScene
{
    public InputFieldSelectable Field;
    public GameObject Container;
    public readonly Dictionary<string, GameObject> Keys = new Dictionary<string, GameObject>();

    // A null label makes a key without text (the extra spacebars), found under "".
    public static KeyboardScene Build(params string[] labels)
    {
        var scene = new KeyboardScene();
        var events = new GameObject("EventSystem");
        events.SetActive(false);
        events.AddComponent<EventSystem>();
        events.AddComponent<VRInputModule>();
        events.SetActive(true);

        var field = new GameObject("NameField");
        field.SetActive(false);
        field.AddComponent<Image>();
        scene.Field = field.AddComponent<InputFieldSelectable>();
        field.SetActive(true);

        var keyboard = new GameObject("VirtualKeyboard");
        keyboard.SetActive(false);
        scene.Container = Child(keyboard, "Keys");
        foreach (string text in labels)
        {
            var key = Child(scene.Container, "Key " + text, typeof(Image));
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
        keyboard.SetActive(true);
        return scene;
    }

    // What the VR input module does when its pointer presses the object it hits (the UI raycast is
    // the test's): another selectable takes the selection, then the press goes to the object.
    public static void Press(GameObject target)
    {
        var data = new PointerEventData(EventSystem.current) { button = PointerEventData.InputButton.Left };
        GameObject selectable = ExecuteEvents.GetEventHandler<ISelectHandler>(target);
        if (selectable != null && selectable != EventSystem.current.currentSelectedGameObject)
            EventSystem.current.SetSelectedGameObject(null, data);
        ExecuteEvents.ExecuteHierarchy(target, data, ExecuteEvents.pointerDownHandler);
    }

    public static string Label(GameObject key) => key.GetComponent<VirtualKey>().label.text;
}
