/*
 * Polls one XInput gamepad every frame and exposes its state through static queries. While no pad
 * is connected, Update checks player indices 0 to 3 and takes the first connected one, also
 * setting Analytics.xinput. It keeps the previous and current snapshots and compares them to
 * derive pressed, down and up flags for each button. Stick directions and triggers also count as
 * buttons once they pass a threshold, while the Trigger and Axis overloads of Get return raw
 * analog values. All fields are static, so every instance shares one controller, and Awake must
 * allocate the status array before any button query.
 */
using System;
using UnityEngine;
using XInputDotNetPure; // Required in C#

public class XInput : MonoBehaviour
{
	/// <summary>
	/// Triggers and stick axes count as pressed only when strictly past this value. For example, a
	/// trigger at 0.5 is not pressed but 0.51 is, and a left stick Y of -0.6 counts as
	/// LThumbstickDown.
	/// </summary>
	private const float AXIS_AS_BUTTON_THRESHOLD = 0.5f;

	// FIELDS
	private static PlayerIndex index;
	private static GamePadState state;
	private static GamePadState prevState;
	/// <summary>
	/// Holds one entry per Button value, indexed by casting the enum to int.
	/// </summary>
	private static ButtonStatus[] buttonStatus;
	private static bool anyButtonPressed;


	public static bool IsConnected { get { return state.IsConnected; } }


	private void Awake()
	{
		ResetStatus();
	}


	// Update is called once per frame
	private void Update()
	{
		// This is cleared first, so an early return with no pad leaves it false.
		anyButtonPressed = false;

		// Check to see if controller is connected
		if (!state.IsConnected)
		{
			// Check all four controllers at most 1 time
			for (int i = 0; i < 4; ++i)
			{
				PlayerIndex testPlayerIndex = (PlayerIndex)i;
				GamePadState testState = GamePad.GetState(testPlayerIndex);
				if (testState.IsConnected)
				{
					// Later frames read only this index until the pad reports disconnected.
					index = testPlayerIndex;
					state = testState;
					Analytics.xinput = true;
					break;
				}
			}
		}

		if (!state.IsConnected)
			return;

		// On the frame a pad is found, prevState and state are two reads of the same pad, so no
		// false down edge appears.
		prevState = state;
		state = GamePad.GetState(index);

		if (!state.IsConnected)
		{
			// Clears every flag so that no button stays reported as held after the pad is lost.
			ResetStatus();
			return;
		}

		// Map button status
		for (int i = 0; i < buttonStatus.Length; i++)
		{
			Button button = (Button)i;
			bool pressed = GetButtonPressed(state, button);
			bool prevPressed = GetButtonPressed(prevState, button);

			buttonStatus[i].pressed = pressed;
			// down is true only on the first frame of a press. For example, prev false and now
			// true gives down true, and holding on later frames keeps pressed true and down false.
			buttonStatus[i].down = pressed && !prevPressed;
			buttonStatus[i].up = !pressed && prevPressed;

			if (pressed)
				anyButtonPressed = true;
		}
	}


	/// <summary>
	/// Check whether there's any input from the controller this frame.
	/// </summary>
	/// <returns><c>True</c> if there's any input this frame, <c>false</c> instead.</returns>
	public static bool AnyInput()
	{
		if (!state.IsConnected)
			return false;

		// The button flag comes from the last Update. The sticks and triggers below are read raw,
		// so any value above zero counts, not only values past the 0.5 threshold.
		if (anyButtonPressed)
			return true;

		// Check if any axis is pressed
		if (Get(Axis.LThumbstick).sqrMagnitude > 0)
			return true;

		if (Get(Axis.RThumbstick).sqrMagnitude > 0)
			return true;

		// Check if any trigger is pressed
		if (Get(Trigger.LIndexTrigger) > 0)
			return true;

		if (Get(Trigger.RIndexTrigger) > 0)
			return true;

		return false;
	}


	/// <summary>
	/// This method and the two below return flags stored by the last Update instead of polling the
	/// pad, so their results agree within a frame.
	/// </summary>
	public static bool Get(XInput.Button button)
	{
		return buttonStatus[(int)button].pressed;
	}


	public static bool GetDown(XInput.Button button)
	{
		return buttonStatus[(int)button].down;
	}


	public static bool GetUp(XInput.Button button)
	{
		return buttonStatus[(int)button].up;
	}


	/// <summary>
	/// Returns the raw trigger value from the current snapshot; any other value gives 0.
	/// </summary>
	public static float Get(XInput.Trigger trigger)
	{
		switch (trigger)
		{
			case Trigger.LIndexTrigger:
				return state.Triggers.Left;
			case Trigger.RIndexTrigger:
				return state.Triggers.Right;
			default:
				return 0;
		}
	}


	/// <summary>
	/// Returns the raw stick position; any other value gives Vector2.zero.
	/// </summary>
	public static Vector2 Get(XInput.Axis axis)
	{
		switch (axis)
		{
			case Axis.LThumbstick:
				return new Vector2(state.ThumbSticks.Left.X, state.ThumbSticks.Left.Y);
			case Axis.RThumbstick:
				return new Vector2(state.ThumbSticks.Right.X, state.ThumbSticks.Right.Y);
			default:
				return Vector2.zero;
		}
	}


	// PRIVATE METHODS
	private void ResetStatus()
	{
		// The array is sized from the enum's name count, so a new Button value gets a slot. Each
		// new entry starts with every flag false.
		int buttonCount = Enum.GetNames(typeof(Button)).Length;
		buttonStatus = new ButtonStatus[buttonCount];

		state = new GamePadState();
	}


	/// <summary>
	/// The parameter shadows the static field, so the same mapping can read either prevState or
	/// state.
	/// </summary>
	private bool GetButtonPressed(GamePadState state, XInput.Button button)
	{
		switch (button)
		{
			case Button.A:
				return state.Buttons.A == ButtonState.Pressed;
			case Button.B:
				return state.Buttons.B == ButtonState.Pressed;
			case Button.X:
				return state.Buttons.X == ButtonState.Pressed;
			case Button.Y:
				return state.Buttons.Y == ButtonState.Pressed;
			case Button.Start:
				return state.Buttons.Start == ButtonState.Pressed;
			case Button.Back:
				return state.Buttons.Back == ButtonState.Pressed;
			case Button.Guide:
				return state.Buttons.Guide == ButtonState.Pressed;
			case Button.LShoulder:
				return state.Buttons.LeftShoulder == ButtonState.Pressed;
			case Button.LThumbstick:
				return state.Buttons.LeftStick == ButtonState.Pressed;
			case Button.RShoulder:
				return state.Buttons.RightShoulder == ButtonState.Pressed;
			case Button.RThumbstick:
				return state.Buttons.RightStick == ButtonState.Pressed;
			case Button.DpadUp:
				return state.DPad.Up == ButtonState.Pressed;
			case Button.DpadDown:
				return state.DPad.Down == ButtonState.Pressed;
			case Button.DpadLeft:
				return state.DPad.Left == ButtonState.Pressed;
			case Button.DpadRight:
				return state.DPad.Right == ButtonState.Pressed;
			case Button.LIndexTrigger:
				return state.Triggers.Left > AXIS_AS_BUTTON_THRESHOLD;
			case Button.RIndexTrigger:
				return state.Triggers.Right > AXIS_AS_BUTTON_THRESHOLD;
			case Button.LThumbstickUp:
				return state.ThumbSticks.Left.Y > AXIS_AS_BUTTON_THRESHOLD;
			case Button.LThumbstickDown:
				return state.ThumbSticks.Left.Y < -AXIS_AS_BUTTON_THRESHOLD;
			case Button.LThumbstickLeft:
				return state.ThumbSticks.Left.X < -AXIS_AS_BUTTON_THRESHOLD;
			case Button.LThumbstickRight:
				return state.ThumbSticks.Left.X > AXIS_AS_BUTTON_THRESHOLD;
			case Button.RThumbstickUp:
				return state.ThumbSticks.Right.Y > AXIS_AS_BUTTON_THRESHOLD;
			case Button.RThumbstickDown:
				return state.ThumbSticks.Right.Y < -AXIS_AS_BUTTON_THRESHOLD;
			case Button.RThumbstickLeft:
				return state.ThumbSticks.Right.X < -AXIS_AS_BUTTON_THRESHOLD;
			case Button.RThumbstickRight:
				return state.ThumbSticks.Right.X > AXIS_AS_BUTTON_THRESHOLD;
			default:
				return false;
		}
	}



	// PUBLIC ENUMS
	/// <summary>
	/// When adding a new value, make sure to update:
	/// - 'GetButtonPressed(...)' method.
	/// </summary>
	public enum Button
	{
		/// <summary>
		/// Declaration order matters, because each value's position is its slot in buttonStatus.
		/// </summary>
		A,
		B,
		X,
		Y,
		Start,
		Back,
		Guide,
		LShoulder,
		LThumbstick,
		RShoulder,
		RThumbstick,
		DpadUp,
		DpadDown,
		DpadLeft,
		DpadRight,
		LIndexTrigger,
		RIndexTrigger,
		LThumbstickUp,
		LThumbstickDown,
		LThumbstickLeft,
		LThumbstickRight,
		RThumbstickUp,
		RThumbstickDown,
		RThumbstickLeft,
		RThumbstickRight,
	}

	public enum Trigger
	{
		LIndexTrigger,
		RIndexTrigger,
	}

	public enum Axis
	{
		LThumbstick,
		RThumbstick,
	}


	/// <summary>
	/// pressed is the current level, while down and up are edges that last one frame.
	/// </summary>
	private struct ButtonStatus
	{
		public bool pressed;
		public bool down;
		public bool up;
	}

}
