// The stand-in engine's IMGUI pass (not a Unity name): OnGUI once a frame, the texts it draws, and the driver's presses and typing.
using System.Collections.Generic;
using UnityEngine;

namespace StandIn
{
    public static partial class Engine
    {
        // What the driver asked for the next pass (waiting), and what the running pass still offers.
        static (string text, int occurrence)? waitingPress, press;
        static (string before, string text)? waitingTyping, typing;
        static int pressesSeen;
        static bool typingArmed;
        // The texts of the labels and buttons that the last pass drew, in order.
        public static readonly List<string> DrawnGUI = new List<string>();

        // PressGUI: during the next frame's OnGUI pass, the occurrence-th (0-based) button drawn
        // (GUILayout.Button; a Toggle flips) whose text, trimmed, equals text trimmed returns true
        // once; then the press is used up, and a press that found no button ends with the pass.
        public static void PressGUI(string text, int occurrence = 0) => waitingPress = (text.Trim(), occurrence);

        // TypeGUI: during the next frame's OnGUI pass, the first text field (TextField, TextArea,
        // PasswordField) drawn after a label or button whose text, trimmed, starts with before
        // returns text (its whole new content) once; it too ends with the pass.
        public static void TypeGUI(string before, string text) => waitingTyping = (before.Trim(), text);

        // After LateUpdate and the cameras: every live behaviour's OnGUI, once, as one pass.
        static partial void DrawGUI()
        {
            press = waitingPress; typing = waitingTyping;
            waitingPress = null; waitingTyping = null;
            pressesSeen = 0; typingArmed = false; DrawnGUI.Clear();
            foreach (MonoBehaviour mb in Live()) Messages.Send(mb, "OnGUI", null);
            press = null; typing = null;
        }

        static void ResetGUI() { waitingPress = press = null; waitingTyping = typing = null; DrawnGUI.Clear(); }

        // A label or button's text as drawn: it arms the typing that waits for it.
        internal static void GUIText(string text)
        {
            DrawnGUI.Add(text);
            if (typing != null && (text ?? "").Trim().StartsWith(typing.Value.before)) typingArmed = true;
        }

        // A button drawn: true when it is the one the driver presses.
        internal static bool GUIPressed(string text)
        {
            GUIText(text);
            if (press == null || (text ?? "").Trim() != press.Value.text || pressesSeen++ != press.Value.occurrence) return false;
            press = null;
            return true;
        }

        // A text field drawn with its content: what the driver types, or the content unchanged.
        internal static string GUITyped(string content)
        {
            if (!typingArmed) return content;
            string typed = typing.Value.text;
            typing = null; typingArmed = false;
            return typed;
        }
    }
}
