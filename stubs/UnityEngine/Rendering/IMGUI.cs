// Stand-in for Unity's immediate-mode GUI – GUI, GUILayout, GUILayoutOption, Event, GUIUtility (Unity engine, not available here): draws nothing; buttons, toggles and text fields answer the driver's presses and typing (StandIn.Engine.PressGUI, TypeGUI).
using System;

namespace UnityEngine
{
    public sealed partial class GUILayoutOption
    {
        internal GUILayoutOption() { }
    }

    public partial class GUI
    {
        static GUI() { StandIn.Engine.Resetting += () => color = Color.white; }

        public static Color color { get; set; } = Color.white;

        public static void Label(Rect position, string text) => StandIn.Engine.GUIText(text);
    }

    [Flags] public enum EventModifiers { Shift = 1, Control = 2, Alt = 4, Command = 8 }

    public sealed partial class Event
    {
        static Event currentEvent;
        static Event() { StandIn.Engine.Resetting += () => currentEvent = null; }
        // The OnGUI pass has no input events: the current event is a blank event unless one is set.
        public static Event current { get => currentEvent ?? (currentEvent = new Event()); set => currentEvent = value; }

        public Event() { }

        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public EventModifiers modifiers { get; set; }
        public bool shift { get => Has(EventModifiers.Shift); set => Set(EventModifiers.Shift, value); }
        public bool control { get => Has(EventModifiers.Control); set => Set(EventModifiers.Control, value); }
        public bool alt { get => Has(EventModifiers.Alt); set => Set(EventModifiers.Alt, value); }
        public bool command { get => Has(EventModifiers.Command); set => Set(EventModifiers.Command, value); }
        bool Has(EventModifiers m) => (modifiers & m) != 0;
        void Set(EventModifiers m, bool on) => modifiers = on ? modifiers | m : modifiers & ~m;

        // A key-down event from Unity's key string: modifier prefixes (& alt, ^ control, % command, # shift), then a key name or character.
        public static Event KeyboardEvent(string key)
        {
            var e = new Event();
            int i = 0;
            for (; i < key.Length - 1 && "&^%#".IndexOf(key[i]) >= 0; i++)
            {
                char c = key[i];
                if (c == '&') e.alt = true;
                else if (c == '^') e.control = true;
                else if (c == '%') e.command = true;
                else e.shift = true;
            }
            string name = key.Substring(i).Trim('[', ']');
            if (name.Length == 1)
            {
                char ch = char.ToLowerInvariant(name[0]);
                if (ch >= 'a' && ch <= 'z' || ch >= '0' && ch <= '9' || ch == ' ') e.keyCode = (KeyCode)ch;
            }
            else if (name.Length > 1)
            {
                switch (name.ToLowerInvariant())
                {
                    case "enter": e.keyCode = KeyCode.KeypadEnter; break;
                    case "esc": e.keyCode = KeyCode.Escape; break;
                    case "up": e.keyCode = KeyCode.UpArrow; break;
                    case "down": e.keyCode = KeyCode.DownArrow; break;
                    case "left": e.keyCode = KeyCode.LeftArrow; break;
                    case "right": e.keyCode = KeyCode.RightArrow; break;
                    default: if (Enum.TryParse(name.Replace(" ", ""), true, out KeyCode k)) e.keyCode = k; break;
                }
            }
            return e;
        }
    }

    public partial class GUIUtility
    {
        static string copyBuffer = "";
        static GUIUtility() { StandIn.Engine.Resetting += () => copyBuffer = ""; }

        // The clipboard, kept in this process (empty at start).
        public static string systemCopyBuffer { get => copyBuffer; set => copyBuffer = value ?? ""; }
    }

    public partial class GUILayout
    {
        /// <summary>
        /// The width is ignored and the option carries nothing, so layout here is unaffected; in
        /// Unity this option fixes the control's width.
        /// </summary>
        public static GUILayoutOption Width(float width) => new GUILayoutOption();
        public static GUILayoutOption Height(float height) => new GUILayoutOption();

        /// <summary>
        /// Area, horizontal and vertical groups keep no nesting here, so an End without its Begin
        /// passes silently; Unity reports a layout error for unbalanced groups.
        /// </summary>
        public static void BeginArea(Rect screenRect) { }
        public static void EndArea() { }
        public static void BeginHorizontal(params GUILayoutOption[] options) { }
        public static void EndHorizontal() { }
        public static void BeginVertical(params GUILayoutOption[] options) { }
        public static void EndVertical() { }
        public static void FlexibleSpace() { }

        public static void Label(string text, params GUILayoutOption[] options) => StandIn.Engine.GUIText(text);
        public static void Label(Texture image, params GUILayoutOption[] options) { }
        public static bool Button(string text, params GUILayoutOption[] options) => StandIn.Engine.GUIPressed(text);
        public static bool Toggle(bool value, string text, params GUILayoutOption[] options) => StandIn.Engine.GUIPressed(text) ? !value : value;
        public static string TextField(string text, params GUILayoutOption[] options) => StandIn.Engine.GUITyped(text);
        public static string TextArea(string text, params GUILayoutOption[] options) => StandIn.Engine.GUITyped(text);
        // What is typed keeps to the field's length, as in Unity.
        public static string PasswordField(string password, char maskChar, int maxLength, params GUILayoutOption[] options)
        {
            string typed = StandIn.Engine.GUITyped(password);
            return typed != password && maxLength > 0 && typed.Length > maxLength ? typed.Substring(0, maxLength) : typed;
        }
        /// <summary>
        /// The value always comes back as given, so the driver can never move this slider; in Unity
        /// the user drags it to any value in the range.
        /// </summary>
        public static float HorizontalSlider(float value, float leftValue, float rightValue, params GUILayoutOption[] options) => value;
    }
}
