// Stand-in for XInputDotNetPure (native gamepad wrapper, not available here): no pad is connected, so every state reads disconnected and released.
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
    }

    public static partial class GamePad
    {
        public static GamePadState GetState(PlayerIndex playerIndex) => GamePadState.Disconnected;
        public static GamePadState GetState(PlayerIndex playerIndex, GamePadDeadZone deadZone) => GamePadState.Disconnected;
    }
}
