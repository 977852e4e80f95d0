using System.Collections.Generic;
using StandIn;
using UnityEngine;
using Xunit;

// Job 17: the gamepad, and the VR controllers as a virtual pad.
public class GamepadTests : GameTest
{
    [Fact]
    public void PadTurnsAndTouchControllersPlayAsAVirtualPad()
    {
        VRScene.Start("Oculus", pad: new Dictionary<string, float>());
        GameObject rightHandModel = HandGrabber.HandGrabbers[(int)HandType.Right].transform.Find("Model").gameObject;
        Assert.True(XInput.IsConnected);
        Assert.True(rightHandModel.activeSelf);

        // The pad's left shoulder snap-turns the player; using the pad puts the VR hands away.
        float yaw = PlayerVRSetup.PlayerRig.eulerAngles.y;
        Engine.Pad["LeftShoulder"] = 1f;
        Engine.RunFor(0.1f);
        Engine.Pad["LeftShoulder"] = 0f;
        Engine.RunFor(0.1f);
        Assert.Equal(-45f, Mathf.DeltaAngle(yaw, PlayerVRSetup.PlayerRig.eulerAngles.y), 3);
        Assert.False(rightHandModel.activeSelf);

        // Unplugged it is gone; plugged back in with the shoulder held, that is no new press.
        Engine.Pad = null;
        Engine.Frame();
        Assert.False(XInput.IsConnected);
        Engine.Pad = new Dictionary<string, float> { ["LeftShoulder"] = 1f };
        yaw = PlayerVRSetup.PlayerRig.eulerAngles.y;
        Engine.RunFor(0.1f);
        Assert.True(XInput.IsConnected);
        Assert.Equal(0f, Mathf.DeltaAngle(yaw, PlayerVRSetup.PlayerRig.eulerAngles.y), 3);

        // The Touch controllers bring the hands back and play as a pad: A is the pad's A (button 0),
        // the left stick its left stick in sevenths of full travel (axis 1 is right).
        Engine.VRControls["A"] = 1f;
        Engine.VRControls["LThumbstickX"] = 0.6f;
        Engine.Frame();
        Assert.True(rightHandModel.activeSelf);
        Assert.Equal(new[] { "BINPUT DOWN 0", "AINPUT 1 18724" }, VirtualPad.Forwarded());
        Engine.Frame();
        Assert.Empty(VirtualPad.Forwarded());
        Assert.True(VirtualGamepadInput.GetButton(0));
        Engine.VRControls["A"] = 0f;
        Engine.VRControls["LThumbstickX"] = 0f;
        Engine.Frame();
        Assert.Equal(new[] { "BINPUT UP 0", "AINPUT 1 0" }, VirtualPad.Forwarded());
        Assert.False(VirtualGamepadInput.GetButton(0));
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }

    // Vive wands: while the left grip is held the left touchpad is the D-pad. Let go of the grip
    // before the pad, the D-pad direction is let go too, as the Touch layouts do with their modifier.
    [Fact]
    public void WandDpadDirectionIsLetGoWithTheGrip()
    {
        VRScene.Start("OpenVR", "vive_controller");
        Engine.VRControls["LHandTrigger"] = 1f;
        Engine.Frame();
        VirtualPad.Forwarded();
        Engine.VRControls["LThumbstick"] = 1f;
        Engine.VRControls["LThumbstickX"] = -0.8f;
        Engine.Frame();
        Assert.Contains("BINPUT DOWN 12", VirtualPad.Forwarded());

        Engine.VRControls["LHandTrigger"] = 0f;
        Engine.Frame();
        Assert.Contains("BINPUT UP 12", VirtualPad.Forwarded());
        Assert.False(VirtualGamepadInput.GetButton(12));
    }

    // Job 20: with SteamVR running, Shift+P shows the controllers' live input and Shift+P again hides
    // it; P alone does nothing.
    [Fact]
    public void ShiftPTogglesTheSteamVrControllerOverlay()
    {
        VRScene.Start("OpenVR", "knuckles");
        string Overlay() => Engine.DrawnGUI.Find(t => t.StartsWith("LAnalog"));
        foreach (var (control, value) in new[] { ("LThumbstickX", 0.5f), ("RThumbstickY", -0.25f), ("LIndexTrigger", 0.75f), ("RHandTrigger", 1f), ("A", 1f) })
            Engine.VRControls[control] = value;
        Hold(0.05f, KeyCode.P);
        Assert.Null(Overlay());

        Hold(0.05f, KeyCode.LeftShift, KeyCode.P);
        string overlay = Overlay();
        Assert.StartsWith("LAnalog: 0.50 | 0.00     RAnalog: 0.00 | -0.25", overlay);
        Assert.Contains("Triggers: 0.75 | 0.00", overlay);
        Assert.Contains("Grips: 0.00 | 1.00", overlay);
        Assert.Contains("[Pressing]", overlay);
        Assert.Contains("A: [||]", overlay.Substring(overlay.IndexOf("[Pressing]")));
        Assert.Contains("RGrip: [||]", overlay);
        Assert.DoesNotContain("B: [||]", overlay);
        Assert.Contains("ControllerType: knuckles", overlay);

        Hold(0.05f, KeyCode.RightShift, KeyCode.P);
        Assert.Null(Overlay());
        Assert.DoesNotContain(Log, line => line.StartsWith("Exception"));
    }
}

// Test-only: what Retroarch sends the emulator for the virtual pad in a frame (its input loop, read
// after the frame as the emulator would get it).
static class VirtualPad
{
    public static List<string> Forwarded()
    {
        var sent = new List<string>();
        for (int i = 0; i < VirtualGamepadInput.BUTTON_COUNT; i++)
        {
            if (VirtualGamepadInput.GetButtonDown(i))
                sent.Add("BINPUT DOWN " + i);
            if (VirtualGamepadInput.GetButtonUp(i))
                sent.Add("BINPUT UP " + i);
        }
        for (int i = 0; i < VirtualGamepadInput.AXIS_COUNT; i++)
        {
            int value = VirtualGamepadInput.GetAxis(i, true);
            if (value != -999999)
                sent.Add("AINPUT " + i + " " + value);
        }
        return sent;
    }
}
