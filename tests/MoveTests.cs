using System;
using System.IO;
using System.Linq;
using StandIn;
using UnityEngine;
using Xunit;

public class MoveTests : GameTest
{
    static float Yaw => PlayerVRSetup.PlayerCamera.transform.eulerAngles.y;
    static float Height => PlayerVRSetup.HeightContainer.localPosition.y;

    [Fact]
    public void WalkLookChangeHeightAndTeleportOnTheDesktop()
    {
        Start();
        Assert.True(Cursor.visible);

        // W walks along the view at up to one unit a second.
        Hold(0.5f, KeyCode.W);
        Vector3 velocity = PlayerController.Rigidbody.velocity;
        Assert.InRange(velocity.z, 0.9f, 1f);
        Assert.InRange(velocity.x, -0.01f, 0.01f);

        // The mouse turns the view only while the cursor is locked: ` locks it.
        Engine.SetAxis("Mouse X", 1f);
        Engine.RunFor(0.2f);
        Assert.InRange(Mathf.DeltaAngle(0f, Yaw), -0.01f, 0.01f);
        Hold(0.05f, KeyCode.BackQuote);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.False(Cursor.visible);
        float before = Yaw;
        Engine.RunFor(0.3f);
        Engine.SetAxis("Mouse X", 0f);
        Engine.Frame();
        float turned = Mathf.DeltaAngle(before, Yaw);
        Assert.InRange(turned, 30f, 90f);

        // Walking now follows the new heading.
        Hold(0.5f, KeyCode.W);
        velocity = PlayerController.Rigidbody.velocity;
        Vector3 forward = Quaternion.Euler(0f, Yaw, 0f) * Vector3.forward;
        Assert.True(Vector3.Angle(forward, new Vector3(velocity.x, 0f, velocity.z)) < 1f);

        // ` again unlocks; the right mouse button locks only while held.
        Hold(0.05f, KeyCode.BackQuote);
        Assert.True(Cursor.visible);
        Engine.PressKeys(new[] { KeyCode.Mouse1 });
        Engine.Frame();
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Hold(0f);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);

        // E raises the view, Q lowers it (never below 0.75), R puts it back.
        Assert.Equal(1.5f, Height, 3);
        Hold(0.3f, KeyCode.E);
        Assert.InRange(Height, 1.7f, 1.85f);
        Hold(1.5f, KeyCode.Q);
        Assert.Equal(0.75f, Height, 3);
        Hold(0.05f, KeyCode.R);
        Assert.Equal(1.5f, Height, 3);
        Assert.DoesNotContain(Log, l => l.StartsWith("Exception"));
    }

    // In VR a stick held forward aims its hand at the floor; let go, the player's head stands over the
    // point aimed at (the height stays), and what the other hand holds comes along. Held back, it aims
    // behind.
    [Fact]
    public void InVrAStickHeldForwardAtTheFloorTeleportsThereWithWhatTheHandsHold()
    {
        VRScene.Start("Oculus");
        HandGrabber left = HandGrabber.HandGrabbers[(int)HandType.Left], right = HandGrabber.HandGrabbers[(int)HandType.Right];
        VRScene.Pose("R", new Vector3(0.2f, 1f, 0.3f), Vector3.zero);
        Engine.Frame();
        GameObject cartridge = VRScene.Grabbable("Cartridge", right.transform.position + new Vector3(0f, 0f, 0.05f));
        Engine.VRControls["RHandTrigger"] = 1f;
        Engine.RunFor(0.1f);
        Assert.Same(cartridge, right.GrabbedObject.gameObject);

        Vector3 Aim(Vector3 direction)
        {
            Transform hand = left.transform;
            return hand.position + direction * (hand.position.y / -direction.y);
        }
        void Teleport(string stick, float value, Vector3 expected)
        {
            float height = PlayerVRSetup.PlayerCamera.transform.position.y;
            Vector3 held = cartridge.transform.position - right.transform.position;
            Engine.VRControls[stick] = value;
            Engine.RunFor(0.1f);
            Engine.VRControls[stick] = 0f;
            Engine.RunFor(0.1f);
            Vector3 head = PlayerVRSetup.PlayerCamera.transform.position;
            Assert.Equal(new Vector3(expected.x, height, expected.z), head, new Near());
            Assert.Same(cartridge, right.GrabbedObject.gameObject);
            Assert.Equal(held, cartridge.transform.position - right.transform.position, new Near());
        }
        VRScene.Pose("L", new Vector3(-0.2f, 1f, 0.3f), new Vector3(45f, 0f, 0f));
        Engine.RunFor(0.05f);
        Teleport("LThumbstickY", 1f, Aim(left.transform.forward));
        Vector3 forward = left.transform.forward;
        Teleport("LThumbstickY", -1f, Aim(new Vector3(-forward.x, forward.y, -forward.z)));
    }

    // In VR every press counts, also one in a frame that no physics step follows (at 60 frames and 50
    // steps a second, one in six): each of six presses of E turns the player by the snap angle, of Q
    // and of the right stick flicked left back by it, and of Space+E raises the view by 0.1.
    [Fact]
    public void InVrEverySnapTurnAndHeightPressCounts()
    {
        VRScene.Start("Oculus");
        // The change that each of six presses, a frame long and seven frames apart, makes to an angle
        // (or a height, as an angle: it changes by less than 180).
        void Presses(float change, Func<float> measure, Action<bool> press)
        {
            for (int i = 0; i < 6; i++)
            {
                float before = measure();
                press(true);
                Engine.Frame();
                press(false);
                Engine.RunFor(0.1f);
                Assert.Equal(change, Mathf.DeltaAngle(before, measure()), 3);
            }
        }
        // A key's presses, with other keys held all along.
        Action<bool> Keys(KeyCode key, params KeyCode[] held) => down => Engine.PressKeys(down ? held.Append(key) : held);
        float snap = Settings.SnapRotationValue;
        Presses(snap, () => Yaw, Keys(KeyCode.E));
        Presses(-snap, () => Yaw, Keys(KeyCode.Q));
        Presses(-snap, () => Yaw, down => Engine.VRControls["RThumbstickX"] = down ? -1f : 0f);
        Presses(0.1f, () => Height, Keys(KeyCode.E, KeyCode.Space));
    }

    sealed class Near : System.Collections.Generic.IEqualityComparer<Vector3>
    {
        public bool Equals(Vector3 a, Vector3 b) => Vector3.Distance(a, b) < 0.01f;
        public int GetHashCode(Vector3 v) => 0;
    }

    // The start's standard input moves the mouse: once ` locks the cursor, the view turns with it.
    [Fact]
    public void TheStartsMouseLinesTurnTheViewOnceTheCursorIsLocked()
    {
        TextReader input = Console.In;
        Console.SetIn(new StringReader("BackQuote\nMouse X=1+Mouse Y=0.5 0.5\n"));
        try { Program.Main(new string[0]); } finally { Console.SetIn(input); }

        // Three degrees a physics step for each unit, for 25 steps.
        Assert.InRange(Yaw, 70f, 80f);
        Assert.InRange(Mathf.Abs(Mathf.DeltaAngle(0f, PlayerVRSetup.PlayerCamera.transform.eulerAngles.x)), 35f, 40f);
    }

    // The mouse-look camera looks only while the right button is held (locking the cursor for that
    // time), and goes on from the pitch it started with, also when that was upwards.
    [Fact]
    public void MouseLookGoesOnFromTheStartingPitch()
    {
        Start();
        var look = new GameObject("LookCamera", typeof(Camera), typeof(PlayerMouseLook)).transform;
        look.localEulerAngles = new Vector3(-10f, 20f, 0f);
        Engine.Frame();

        Engine.SetAxis("Mouse X", 1f);
        Engine.SetAxis("Mouse Y", 1f);
        Engine.RunFor(0.1f);
        Assert.Equal(350f, look.localEulerAngles.x, 2);

        Engine.PressKeys(new[] { KeyCode.Mouse1 });
        Engine.RunFor(0.1f);
        Assert.Equal(CursorLockMode.Locked, Cursor.lockState);
        Assert.Equal(-28f, Mathf.DeltaAngle(0f, look.localEulerAngles.x), 2);
        Assert.Equal(38f, look.localEulerAngles.y, 2);

        Hold(0f);
        Assert.Equal(CursorLockMode.None, Cursor.lockState);
        Assert.True(Cursor.visible);
    }
}
