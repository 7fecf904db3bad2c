// Plain stand-in for the Unity engine: Input (keys, axes, mouse position set by the host), KeyCode, Cursor, CursorLockMode and Screen.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// Holds only some of Unity's key codes, with the same numbers Unity gives them.
    /// </summary>
    public enum KeyCode
    {
        None = 0,
        Backspace = 8,
        Tab = 9,
        Clear = 12,
        Return = 13,
        Pause = 19,
        Escape = 27,
        Space = 32,
        Quote = 39,
        Comma = 44,
        Minus = 45,
        Period = 46,
        Slash = 47,
        Alpha0 = 48,
        Alpha1 = 49,
        Alpha2 = 50,
        Alpha3 = 51,
        Alpha4 = 52,
        Alpha5 = 53,
        Alpha6 = 54,
        Alpha7 = 55,
        Alpha8 = 56,
        Alpha9 = 57,
        Semicolon = 59,
        LeftBracket = 91,
        Backslash = 92,
        RightBracket = 93,
        BackQuote = 96,
        A = 97,
        B = 98,
        C = 99,
        D = 100,
        E = 101,
        F = 102,
        G = 103,
        H = 104,
        I = 105,
        J = 106,
        K = 107,
        L = 108,
        M = 109,
        N = 110,
        O = 111,
        P = 112,
        Q = 113,
        R = 114,
        S = 115,
        T = 116,
        U = 117,
        V = 118,
        W = 119,
        X = 120,
        Y = 121,
        Z = 122,
        Delete = 127,
        Keypad0 = 256,
        Keypad1 = 257,
        Keypad2 = 258,
        Keypad3 = 259,
        Keypad4 = 260,
        Keypad5 = 261,
        Keypad6 = 262,
        Keypad7 = 263,
        Keypad8 = 264,
        Keypad9 = 265,
        KeypadEnter = 271,
        UpArrow = 273,
        DownArrow = 274,
        RightArrow = 275,
        LeftArrow = 276,
        Insert = 277,
        Home = 278,
        End = 279,
        PageUp = 280,
        PageDown = 281,
        F1 = 282,
        F2 = 283,
        F3 = 284,
        F4 = 285,
        F5 = 286,
        F6 = 287,
        F7 = 288,
        F8 = 289,
        F9 = 290,
        F10 = 291,
        F11 = 292,
        F12 = 293,
        CapsLock = 301,
        RightShift = 303,
        LeftShift = 304,
        RightControl = 305,
        LeftControl = 306,
        RightAlt = 307,
        LeftAlt = 308,
        Mouse0 = 323,
        Mouse1 = 324,
        Mouse2 = 325,
        Mouse3 = 326,
        Mouse4 = 327,
        Mouse5 = 328,
        Mouse6 = 329
    }

    public static class Input
    {
        static readonly HashSet<KeyCode> s_Held = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Down = new HashSet<KeyCode>();
        static readonly HashSet<KeyCode> s_Up = new HashSet<KeyCode>();
        static readonly Dictionary<string, float> s_Axes = new Dictionary<string, float>();
        static Vector3 s_MousePosition;

        public static bool GetKey(KeyCode key)
        {
            return s_Held.Contains(key);
        }

        public static bool GetKeyDown(KeyCode key)
        {
            return s_Down.Contains(key);
        }

        public static bool GetKeyUp(KeyCode key)
        {
            return s_Up.Contains(key);
        }

        /// <summary>
        /// Returns the raw value with no smoothing, unlike Unity, where GetAxis eases keyboard
        /// input by the axis's sensitivity and gravity.
        /// </summary>
        public static float GetAxis(string axisName)
        {
            return GetAxisRaw(axisName);
        }

        /// <summary>
        /// An axis that was never set gives 0 here, unlike Unity, which throws for an axis not set
        /// up in its input settings; for "Horizontal" and "Vertical", held keys add to the set
        /// value, so with D held and a set value of 0.5 the sum 1.5 is clamped to 1.
        /// </summary>
        public static float GetAxisRaw(string axisName)
        {
            s_Axes.TryGetValue(axisName, out float value);
            if (axisName == "Horizontal")
            {
                value += KeyAxis(KeyCode.D, KeyCode.RightArrow) - KeyAxis(KeyCode.A, KeyCode.LeftArrow);
            }
            else if (axisName == "Vertical")
            {
                value += KeyAxis(KeyCode.W, KeyCode.UpArrow) - KeyAxis(KeyCode.S, KeyCode.DownArrow);
            }
            else
            {
                return value;
            }
            return Mathf.Clamp(value, -1f, 1f);
        }

        static float KeyAxis(KeyCode a, KeyCode b)
        {
            return s_Held.Contains(a) || s_Held.Contains(b) ? 1f : 0f;
        }

        public static Vector3 mousePosition
        {
            get { return s_MousePosition; }
        }

        internal static void SetKey(KeyCode key, bool held)
        {
            if (held && s_Held.Add(key))
            {
                s_Down.Add(key);
            }
            else if (!held && s_Held.Remove(key))
            {
                s_Up.Add(key);
            }
        }

        internal static void SetAxis(string name, float value)
        {
            s_Axes[name] = value;
        }

        internal static void SetMousePosition(Vector3 position)
        {
            s_MousePosition = position;
        }

        // Key edges and mouse motion (the "Mouse ..." axes) last one frame.
        internal static void EndFrame()
        {
            s_Down.Clear();
            s_Up.Clear();
            var mouseAxes = new List<string>();
            foreach (string name in s_Axes.Keys)
            {
                if (name.StartsWith("Mouse "))
                {
                    mouseAxes.Add(name);
                }
            }
            foreach (string name in mouseAxes)
            {
                s_Axes[name] = 0f;
            }
        }

        internal static void Reset()
        {
            s_Held.Clear();
            s_Down.Clear();
            s_Up.Clear();
            s_Axes.Clear();
            s_MousePosition = Vector3.zero;
        }
    }

    public enum CursorLockMode
    {
        None = 0,
        Locked = 1
    }

    public static class Cursor
    {
        public static CursorLockMode lockState { get; set; }

        public static bool visible { get; set; } = true;

        internal static void Reset()
        {
            lockState = CursorLockMode.None;
            visible = true;
        }
    }

    public static class Screen
    {
        /// <summary>
        /// Fixed at 1920 by 1080 in this stub, unlike Unity, which reports the real size of the
        /// window or display.
        /// </summary>
        public static int width
        {
            get { return 1920; }
        }

        public static int height
        {
            get { return 1080; }
        }
    }
}
