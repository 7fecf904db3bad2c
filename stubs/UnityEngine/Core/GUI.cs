// Plain stand-in for the Unity engine: immediate-mode GUI (Label/Box recorded per frame), GUISkin and GUIStyle.
using System.Collections.Generic;

namespace UnityEngine
{
    public class GUIStyle
    {
        public int fontSize { get; set; }
    }

    public class GUISkin
    {
        public GUIStyle label { get; set; } = new GUIStyle();
    }

    public static class GUI
    {
        static GUISkin s_Skin = new GUISkin();
        static readonly List<(string kind, Rect rect, string text)> s_Building = new List<(string kind, Rect rect, string text)>();
        internal static List<(string kind, Rect rect, string text)> s_LastFrame = new List<(string kind, Rect rect, string text)>();

        public static Color color { get; set; } = Color.white;

        public static GUISkin skin
        {
            get { return s_Skin; }
        }

        /// <summary>
        /// Records the label for the host to read after the frame instead of drawing it on screen
        /// as Unity does; Box does the same.
        /// </summary>
        public static void Label(Rect position, string text)
        {
            s_Building.Add(("Label", position, text));
        }

        public static void Box(Rect position, string text)
        {
            s_Building.Add(("Box", position, text));
        }

        public static void DrawTexture(Rect position, Texture image)
        {
        }

        internal static void BeginFrame()
        {
            s_Building.Clear();
        }

        internal static void EndFrame()
        {
            s_LastFrame = new List<(string kind, Rect rect, string text)>(s_Building);
        }

        internal static void Reset()
        {
            s_Skin = new GUISkin();
            color = Color.white;
            s_Building.Clear();
            s_LastFrame = new List<(string kind, Rect rect, string text)>();
        }
    }
}
