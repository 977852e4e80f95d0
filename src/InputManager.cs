using System;
using System.Collections.Generic;
using UnityEngine;

namespace EmuVR.InputManager
{
    // Maps the game's buttons and analogs to the devices. Keyboard and mouse always count, the gamepad
    // while one is connected, and the VR controllers of the running SDK (Touch through OVRInput or
    // SteamVR, or Vive wands through SteamVR). A button is held while any of its bindings is.
    //
    // Keyboard and mouse: WASD walk, Q/E lower/raise the view (snap turn in VR), R resets the height,
    // Space is the height modifier in VR, F engages a system, Escape disengages, T toggles the TV (or
    // opens a system), C changes cables, Left mouse grabs, middle mouse throws, Shift is the modifier,
    // Left Ctrl rotates a carried object with the mouse, Left Alt rotates it in plane, the wheel moves
    // it nearer or farther, the right mouse button locks the cursor while held and ` toggles the lock,
    // +/- change the selected TV's volume.
    // Gamepad: left stick walks, right stick turns (and rotates a carried object), A grabs, B throws,
    // X engages, Guide disengages, Y toggles the TV, Back changes cables, LT is the modifier, RT rotates
    // in plane (with the left stick click: in 3D), LB/RB lower/raise the view, the right stick click
    // resets the height, D-pad up/down change the volume.
    // VR: the index trigger pressed lightly shows the hand's pointer and pressed fully selects; the grip
    // grabs from afar what the pointer selected; left stick walks, right stick turns; stick directions
    // are the L/R direction buttons, forward/back on a stick aim a teleport; pointing at a TV, stick
    // up/down change its volume. Touch: A engages, B toggles the TV, X changes cables, Y resets the
    // height, the left stick click is the modifier, the right stick click rotates in plane, the left
    // menu button (both menu buttons under SteamVR) disengages. Wands: right menu engages, left menu
    // toggles the TV, both menus disengage, the left grip is the modifier.
    public static class InputManager
    {
        abstract class Binding
        {
            public abstract bool Held { get; }
            public abstract bool Down { get; }
            public abstract bool Up { get; }
        }

        class KeyBinding : Binding
        {
            readonly KeyCode key;
            public KeyBinding(KeyCode key) { this.key = key; }
            public override bool Held => Input.GetKey(key);
            public override bool Down => Input.GetKeyDown(key);
            public override bool Up => Input.GetKeyUp(key);
        }

        class PadBinding : Binding
        {
            readonly XInput.Button button;
            public PadBinding(XInput.Button button) { this.button = button; }
            public override bool Held => XInput.IsConnected && XInput.Get(button);
            public override bool Down => XInput.IsConnected && XInput.GetDown(button);
            public override bool Up => XInput.IsConnected && XInput.GetUp(button);
        }

        class OvrBinding : Binding
        {
            readonly OVRInput.RawButton button;
            public OvrBinding(OVRInput.RawButton button) { this.button = button; }
            static bool Active => PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.Oculus;
            public override bool Held => Active && OVRInput.Get(button, OVRInput.Controller.Touch);
            public override bool Down => Active && OVRInput.GetDown(button, OVRInput.Controller.Touch);
            public override bool Up => Active && OVRInput.GetUp(button, OVRInput.Controller.Touch);
        }

        class SteamTouchBinding : Binding
        {
            readonly SteamVRInput.TouchButton button;
            public SteamTouchBinding(SteamVRInput.TouchButton button) { this.button = button; }
            static bool Active => PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && SteamVRInput.TouchMode;
            public override bool Held => Active && SteamVRInput.Get(button);
            public override bool Down => Active && SteamVRInput.GetDown(button);
            public override bool Up => Active && SteamVRInput.GetUp(button);
        }

        class SteamWandBinding : Binding
        {
            readonly SteamVRInput.Button button;
            public SteamWandBinding(SteamVRInput.Button button) { this.button = button; }
            static bool Active => PlayerVRSetup.VRMode == PlayerVRSetup.VRSDK.OpenVR && !SteamVRInput.TouchMode;
            public override bool Held => Active && SteamVRInput.Get(button);
            public override bool Down => Active && SteamVRInput.GetDown(button);
            public override bool Up => Active && SteamVRInput.GetUp(button);
        }

        // Held while a value is past a threshold; edges come from comparing with the previous frame.
        class ThresholdBinding : Binding
        {
            readonly Func<float> value;
            readonly float threshold;
            bool held, prev;
            int frame = -1;
            public ThresholdBinding(Func<float> value, float threshold) { this.value = value; this.threshold = threshold; }
            void Refresh()
            {
                if (frame == Time.frameCount)
                    return;
                frame = Time.frameCount;
                prev = held;
                held = value() > threshold;
            }
            public override bool Held { get { Refresh(); return held; } }
            public override bool Down { get { Refresh(); return held && !prev; } }
            public override bool Up { get { Refresh(); return !held && prev; } }
        }

        // Both bindings together: goes down when the second of them does, up when the first lets go.
        class ChordBinding : Binding
        {
            readonly Binding a, b;
            public ChordBinding(Binding a, Binding b) { this.a = a; this.b = b; }
            public override bool Held => a.Held && b.Held;
            public override bool Down => (a.Down && b.Held) || (b.Down && a.Held);
            public override bool Up => (a.Up && (b.Held || b.Up)) || (b.Up && (a.Held || a.Up));
        }

        // Held while any of the given bindings is.
        class AnyBinding : Binding
        {
            readonly Binding[] list;
            public AnyBinding(Binding[] list) { this.list = list; }
            public override bool Held => Array.Exists(list, b => b.Held);
            public override bool Down => Array.Exists(list, b => b.Down);
            public override bool Up => Array.Exists(list, b => b.Up) && !Held;
        }

        const float PointerThreshold = 0.1f;

        static readonly Dictionary<Button, Binding[]> bindings = new Dictionary<Button, Binding[]>();

        static Binding Key(KeyCode key) => new KeyBinding(key);
        static Binding Pad(XInput.Button button) => new PadBinding(button);
        static Binding Ovr(OVRInput.RawButton button) => new OvrBinding(button);
        static Binding Touch(SteamVRInput.TouchButton button) => new SteamTouchBinding(button);
        static Binding Wand(SteamVRInput.Button button) => new SteamWandBinding(button);
        static Binding Chord(Binding a, Binding b) => new ChordBinding(a, b);
        static Binding Combined(Binding[] list) => new AnyBinding(list);
        static Binding Pointer(HandType hand) => new ThresholdBinding(() => VRTrigger(hand), PointerThreshold);

        static void Bind(Button button, params Binding[] list) => bindings[button] = list;

        static InputManager()
        {
            Bind(Button.EngageSystem, Key(KeyCode.F), Pad(XInput.Button.X), Ovr(OVRInput.RawButton.A), Touch(SteamVRInput.TouchButton.A), Wand(SteamVRInput.Button.RMenu));
            Bind(Button.DisengageSystem, Key(KeyCode.Escape), Pad(XInput.Button.Guide), Ovr(OVRInput.RawButton.Start),
                Chord(Touch(SteamVRInput.TouchButton.LMenu), Touch(SteamVRInput.TouchButton.RMenu)),
                Chord(Wand(SteamVRInput.Button.LMenu), Wand(SteamVRInput.Button.RMenu)));
            Bind(Button.ToggleTV, Key(KeyCode.T), Pad(XInput.Button.Y), Ovr(OVRInput.RawButton.B), Touch(SteamVRInput.TouchButton.B), Wand(SteamVRInput.Button.LMenu));
            Bind(Button.ChangeCable, Key(KeyCode.C), Pad(XInput.Button.Back), Ovr(OVRInput.RawButton.X), Touch(SteamVRInput.TouchButton.X));
            Bind(Button.UberModifier, Key(KeyCode.LeftShift), Key(KeyCode.RightShift), Pad(XInput.Button.LIndexTrigger),
                Ovr(OVRInput.RawButton.LThumbstick), Touch(SteamVRInput.TouchButton.LThumbstick), Wand(SteamVRInput.Button.LGrip));
            Bind(Button.GrabObject, Key(KeyCode.Mouse0), Pad(XInput.Button.A));
            Bind(Button.ThrowObject, Key(KeyCode.Mouse2), Pad(XInput.Button.B));
            Bind(Button.RotateObjectModifierA, Key(KeyCode.LeftControl), Pad(XInput.Button.LThumbstick));
            Bind(Button.RotateObjectModifierB, Key(KeyCode.LeftAlt), Pad(XInput.Button.RIndexTrigger),
                Ovr(OVRInput.RawButton.RThumbstick), Touch(SteamVRInput.TouchButton.RThumbstick));
            Bind(Button.DistantGrabLeft, Ovr(OVRInput.RawButton.LHandTrigger), Touch(SteamVRInput.TouchButton.LGrip), Wand(SteamVRInput.Button.LGrip));
            Bind(Button.DistantGrabRight, Ovr(OVRInput.RawButton.RHandTrigger), Touch(SteamVRInput.TouchButton.RGrip), Wand(SteamVRInput.Button.RGrip));
            Bind(Button.LeftSelect, Ovr(OVRInput.RawButton.LIndexTrigger), Touch(SteamVRInput.TouchButton.LTrigger), Wand(SteamVRInput.Button.LTrigger));
            Bind(Button.RightSelect, Ovr(OVRInput.RawButton.RIndexTrigger), Touch(SteamVRInput.TouchButton.RTrigger), Wand(SteamVRInput.Button.RTrigger));
            Bind(Button.HandPointerLeft, Pointer(HandType.Left));
            Bind(Button.HandPointerRight, Pointer(HandType.Right));
            Bind(Button.LLeft, LeftStick(2));
            Bind(Button.LRight, LeftStick(3));
            Bind(Button.RLeft, RightStick(2));
            Bind(Button.RRight, RightStick(3));
            Bind(Button.RUp, RightStick(0));
            Bind(Button.RDown, RightStick(1));
            Bind(Button.HeightModifier, Key(KeyCode.Space));
            Bind(Button.HeightReset, Key(KeyCode.R), Pad(XInput.Button.RThumbstick), Ovr(OVRInput.RawButton.Y), Touch(SteamVRInput.TouchButton.Y));
            Bind(Button.SnapTurnLeft, Key(KeyCode.Q), Pad(XInput.Button.LShoulder));
            Bind(Button.SnapTurnRight, Key(KeyCode.E), Pad(XInput.Button.RShoulder));
            Bind(Button.TeleportForwardLeft, LeftStick(0));
            Bind(Button.TeleportForwardRight, RightStick(0));
            Bind(Button.TeleportBackLeft, LeftStick(1));
            Bind(Button.TeleportBackRight, RightStick(1));
            Bind(Button.WalkForward, Key(KeyCode.W));
            Bind(Button.WalkBackward, Key(KeyCode.S));
            Bind(Button.WalkLeft, Key(KeyCode.A));
            Bind(Button.WalkRight, Key(KeyCode.D));
            Bind(Button.LockCursor, Key(KeyCode.Mouse1));
            Bind(Button.ToggleLockCursor, Key(KeyCode.BackQuote));
            Bind(Button.VolumeUp, Key(KeyCode.Equals), Key(KeyCode.KeypadPlus), Pad(XInput.Button.DpadUp),
                Chord(Pointer(HandType.Left), Combined(LeftStick(0))), Chord(Pointer(HandType.Right), Combined(RightStick(0))));
            Bind(Button.VolumeDown, Key(KeyCode.Minus), Key(KeyCode.KeypadMinus), Pad(XInput.Button.DpadDown),
                Chord(Pointer(HandType.Left), Combined(LeftStick(1))), Chord(Pointer(HandType.Right), Combined(RightStick(1))));
        }

        // A stick tilted (or a wand's pad pressed) towards 0 up, 1 down, 2 left, 3 right.
        static Binding[] LeftStick(int direction)
        {
            OVRInput.RawButton[] ovr = { OVRInput.RawButton.LThumbstickUp, OVRInput.RawButton.LThumbstickDown, OVRInput.RawButton.LThumbstickLeft, OVRInput.RawButton.LThumbstickRight };
            SteamVRInput.TouchButton[] touch = { SteamVRInput.TouchButton.LDpadUp, SteamVRInput.TouchButton.LDpadDown, SteamVRInput.TouchButton.LDpadLeft, SteamVRInput.TouchButton.LDpadRight };
            SteamVRInput.Button[] wand = { SteamVRInput.Button.LPadUp, SteamVRInput.Button.LPadDown, SteamVRInput.Button.LPadLeft, SteamVRInput.Button.LPadRight };
            return new[] { Ovr(ovr[direction]), Touch(touch[direction]), Wand(wand[direction]) };
        }

        static Binding[] RightStick(int direction)
        {
            OVRInput.RawButton[] ovr = { OVRInput.RawButton.RThumbstickUp, OVRInput.RawButton.RThumbstickDown, OVRInput.RawButton.RThumbstickLeft, OVRInput.RawButton.RThumbstickRight };
            SteamVRInput.TouchButton[] touch = { SteamVRInput.TouchButton.RDpadUp, SteamVRInput.TouchButton.RDpadDown, SteamVRInput.TouchButton.RDpadLeft, SteamVRInput.TouchButton.RDpadRight };
            SteamVRInput.Button[] wand = { SteamVRInput.Button.RPadUp, SteamVRInput.Button.RPadDown, SteamVRInput.Button.RPadLeft, SteamVRInput.Button.RPadRight };
            return new[] { Ovr(ovr[direction]), Touch(touch[direction]), Wand(wand[direction]) };
        }

        public static bool GetButton(Button button)
        {
            Binding[] list;
            if (!bindings.TryGetValue(button, out list))
                return false;
            foreach (Binding binding in list)
                if (binding.Held)
                    return true;
            return false;
        }

        public static bool GetButtonDown(Button button)
        {
            Binding[] list;
            if (!bindings.TryGetValue(button, out list))
                return false;
            foreach (Binding binding in list)
                if (binding.Down)
                    return true;
            return false;
        }

        // Up once the last binding that held the button lets go.
        public static bool GetButtonUp(Button button)
        {
            Binding[] list;
            if (!bindings.TryGetValue(button, out list))
                return false;
            bool up = false;
            foreach (Binding binding in list)
            {
                if (binding.Held)
                    return false;
                if (binding.Up)
                    up = true;
            }
            return up;
        }

        public static Vector2 GetAnalog(Analog analog)
        {
            switch (analog)
            {
                case Analog.ApproximateObject:
                    return new Vector2(0f, Input.GetAxis("Mouse ScrollWheel"));
                case Analog.RotateObjectMouse:
                case Analog.RotateCameraMouse:
                    return new Vector2(Input.GetAxis("Mouse X"), Input.GetAxis("Mouse Y"));
                case Analog.RotateObjectController:
                    return PadStick(XInput.Axis.RThumbstick) + VRStick(HandType.Right);
                case Analog.RotateCameraVR:
                    return VRStick(HandType.Right);
                case Analog.RotateCameraController:
                    return PadStick(XInput.Axis.RThumbstick);
                case Analog.Walk:
                    return PadStick(XInput.Axis.LThumbstick) + VRStick(HandType.Left);
            }
            return Vector2.zero;
        }

        static Vector2 PadStick(XInput.Axis axis)
        {
            return XInput.IsConnected ? XInput.Get(axis) : Vector2.zero;
        }

        // The VR controller's stick, or a wand's touchpad as set by the Vive touch mode.
        static Vector2 VRStick(HandType hand)
        {
            switch (PlayerVRSetup.VRMode)
            {
                case PlayerVRSetup.VRSDK.Oculus:
                    return OVRInput.Get(hand == HandType.Left ? OVRInput.RawAxis2D.LThumbstick : OVRInput.RawAxis2D.RThumbstick, OVRInput.Controller.Touch);
                case PlayerVRSetup.VRSDK.OpenVR:
                    return SteamVRInput.TouchMode ? SteamVRInput.GetAnalog(hand) : SteamVRInput.GetViveTouchpadAxis(hand);
            }
            return Vector2.zero;
        }

        static float VRTrigger(HandType hand)
        {
            switch (PlayerVRSetup.VRMode)
            {
                case PlayerVRSetup.VRSDK.Oculus:
                    return OVRInput.Get(hand == HandType.Left ? OVRInput.RawAxis1D.LIndexTrigger : OVRInput.RawAxis1D.RIndexTrigger, OVRInput.Controller.Touch);
                case PlayerVRSetup.VRSDK.OpenVR:
                    return SteamVRInput.GetTriggerValue(hand);
            }
            return 0f;
        }
    }
}
