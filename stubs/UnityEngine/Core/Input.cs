// Stand-in for Unity's Input, KeyCode and the IMGUI Event: keys, mouse buttons, moves and the wheel held by the console for one frame.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine
{
    public enum KeyCode
    {
        None = 0, Backspace = 8, Tab = 9, Return = 13, Pause = 19, Escape = 27, Space = 32,
        Quote = 39, Comma = 44, Minus = 45, Period = 46, Slash = 47,
        Alpha0 = 48, Alpha1, Alpha2, Alpha3, Alpha4, Alpha5, Alpha6, Alpha7, Alpha8, Alpha9,
        Semicolon = 59, Equals = 61, LeftBracket = 91, Backslash = 92, RightBracket = 93, BackQuote = 96,
        A = 97, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Delete = 127,
        Keypad0 = 256, Keypad1, Keypad2, Keypad3, Keypad4, Keypad5, Keypad6, Keypad7, Keypad8, Keypad9,
        KeypadPeriod, KeypadDivide, KeypadMultiply, KeypadMinus, KeypadPlus, KeypadEnter, KeypadEquals,
        UpArrow = 273, DownArrow, RightArrow, LeftArrow, Insert, Home, End, PageUp, PageDown,
        F1 = 282, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Numlock = 300, CapsLock, ScrollLock, RightShift, LeftShift, RightControl, LeftControl, RightAlt, LeftAlt,
        RightCommand, LeftCommand, LeftWindows, RightWindows,
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> held = new HashSet<KeyCode>();
        internal static KeyCode lastKey;

        public static void SetHeld(IEnumerable<KeyCode> keys)
        {
            held.Clear();
            held.UnionWith(keys);
            lastKey = keys.LastOrDefault(k => !IsModifier(k));
        }
        // The console's mouse: a button held and a move (pixels) over the View, or wheel steps, for one frame.
        static int mouseButton = -1;
        static Vector2 mouseDelta;

        public static void SetMouse(int button, float dx, float dy)
        {
            mouseButton = button;
            mouseDelta = new Vector2(dx, dy);
            mousePosition += new Vector3(dx, dy, 0);
        }
        public static void SetScroll(float steps) => mouseScrollDelta = new Vector2(0, steps);

        internal static void EndFrame()
        {
            held.Clear();
            lastKey = KeyCode.None;
            (mouseButton, mouseDelta, mouseScrollDelta) = (-1, Vector2.zero, Vector2.zero);
        }
        internal static bool IsModifier(KeyCode k) => k >= KeyCode.Numlock && k <= KeyCode.RightWindows;

        public static bool GetKey(KeyCode key) => held.Contains(key);
        /// <summary>
        /// True on every frame the console holds the key, whereas Unity's GetKeyDown is true only
        /// on the frame the press begins; anyKeyDown below behaves the same way.
        /// </summary>
        public static bool GetKeyDown(KeyCode key) => held.Contains(key);
        public static bool anyKey => held.Count > 0;
        public static bool anyKeyDown => held.Count > 0;
        /// <summary>
        /// Settable here and moved by SetMouse, whereas Unity's mousePosition is read-only.
        /// </summary>
        public static Vector3 mousePosition { get; set; }
        public static Vector2 mouseScrollDelta { get; private set; }
        public static bool GetMouseButton(int button) => button == mouseButton;
        // As the default input settings have them: a mouse axis is the move in pixels times 0.1.
        public static float GetAxis(string axisName) => axisName == "Mouse X" ? mouseDelta.x * 0.1f : axisName == "Mouse Y" ? mouseDelta.y * 0.1f : 0;
    }

    public enum EventType { MouseDown = 0, MouseUp = 1, KeyDown = 4, KeyUp = 5, Repaint = 7, Layout = 8 }

    public sealed class Event
    {
        public static Event current { get; internal set; }
        public EventType type { get; set; }
        public KeyCode keyCode { get; set; }
        public char character { get; set; }
        public bool isKey => type == EventType.KeyDown || type == EventType.KeyUp;

        /// <summary>
        /// Unity also sends mouse and KeyUp events, but here a frame yields only Layout, at most
        /// one key (the last non-modifier passed to SetHeld) and Repaint.
        /// </summary>
        internal static IEnumerable<Event> ForFrame()
        {
            yield return new Event { type = EventType.Layout };
            var k = Input.lastKey;
            if (k != KeyCode.None)
            {
                yield return new Event { type = EventType.KeyDown, keyCode = k };
                if (k >= KeyCode.Space && k <= KeyCode.Z)
                    yield return new Event { type = EventType.KeyDown, character = (char)k };
            }
            yield return new Event { type = EventType.Repaint };
        }
    }
}
