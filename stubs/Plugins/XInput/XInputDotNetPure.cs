// Stand-in for XInputDotNetPure (native gamepad wrapper, not available here): no pad is connected unless the driver sets one (StandIn.Engine.Pad, in slot One); else every state reads disconnected and released.
using System.Collections.Generic;

namespace XInputDotNetPure
{
    public enum PlayerIndex { One, Two, Three, Four }

    public enum ButtonState { Pressed, Released }

    public enum GamePadDeadZone { Circular, IndependentAxes, None }

    public partial struct GamePadButtons
    {
        public ButtonState Start, Back, LeftStick, RightStick, LeftShoulder, RightShoulder, Guide, A, B, X, Y;

        internal static GamePadButtons AllReleased => new GamePadButtons
        {
            Start = ButtonState.Released, Back = ButtonState.Released, LeftStick = ButtonState.Released,
            RightStick = ButtonState.Released, LeftShoulder = ButtonState.Released, RightShoulder = ButtonState.Released,
            Guide = ButtonState.Released, A = ButtonState.Released, B = ButtonState.Released,
            X = ButtonState.Released, Y = ButtonState.Released,
        };
    }

    public partial struct GamePadDPad
    {
        public ButtonState Up, Down, Left, Right;

        internal static GamePadDPad AllReleased => new GamePadDPad
        {
            Up = ButtonState.Released, Down = ButtonState.Released, Left = ButtonState.Released, Right = ButtonState.Released,
        };
    }

    public partial struct GamePadTriggers
    {
        public float Left, Right;
    }

    public partial struct GamePadThumbSticks
    {
        public partial struct StickValue
        {
            public float X, Y;
        }

        public StickValue Left, Right;
    }

    public partial struct GamePadState
    {
        public bool IsConnected { get; private set; }
        public GamePadButtons Buttons { get; private set; }
        public GamePadDPad DPad { get; private set; }
        public GamePadTriggers Triggers { get; private set; }
        public GamePadThumbSticks ThumbSticks { get; private set; }

        internal static GamePadState Disconnected => new GamePadState
        {
            Buttons = GamePadButtons.AllReleased,
            DPad = GamePadDPad.AllReleased,
        };

        // The driver's pad (StandIn.Engine.Pad), by XInputDotNetPure's names.
        internal static GamePadState Read(Dictionary<string, float> pad)
        {
            float Axis(string name) => StandIn.Engine.Read(pad, name);
            ButtonState Button(string name) => Axis(name) >= 0.5f ? ButtonState.Pressed : ButtonState.Released;
            return new GamePadState
            {
                IsConnected = true,
                Buttons = new GamePadButtons
                {
                    Start = Button("Start"), Back = Button("Back"), LeftStick = Button("LeftStick"), RightStick = Button("RightStick"),
                    LeftShoulder = Button("LeftShoulder"), RightShoulder = Button("RightShoulder"), Guide = Button("Guide"),
                    A = Button("A"), B = Button("B"), X = Button("X"), Y = Button("Y"),
                },
                DPad = new GamePadDPad { Up = Button("DPadUp"), Down = Button("DPadDown"), Left = Button("DPadLeft"), Right = Button("DPadRight") },
                Triggers = new GamePadTriggers { Left = Axis("LeftTrigger"), Right = Axis("RightTrigger") },
                ThumbSticks = new GamePadThumbSticks
                {
                    Left = new GamePadThumbSticks.StickValue { X = Axis("LeftStickX"), Y = Axis("LeftStickY") },
                    Right = new GamePadThumbSticks.StickValue { X = Axis("RightStickX"), Y = Axis("RightStickY") },
                },
            };
        }
    }

    public static partial class GamePad
    {
        /// <summary>
        /// Neither overload applies a dead zone, so stick values come through exactly as the driver
        /// set them; XInputDotNetPure filters the thumbsticks by the zone it is given, and by
        /// IndependentAxes when none is given.
        /// </summary>
        public static GamePadState GetState(PlayerIndex playerIndex) =>
            playerIndex == PlayerIndex.One && StandIn.Engine.Pad != null ? GamePadState.Read(StandIn.Engine.Pad) : GamePadState.Disconnected;
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone) => GetState(playerIndex);
    }
}
