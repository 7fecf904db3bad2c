// Plain stand-in for the Unity engine: Debug (log lines to standard output; lines drawn nowhere) and Gizmos (draw nothing).
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message)
        {
            Console.Out.WriteLine(message == null ? "Null" : message.ToString());
        }

        public static void LogWarning(object message)
        {
            Console.Out.WriteLine("Warning: " + (message == null ? "Null" : message.ToString()));
        }

        public static void LogError(object message)
        {
            Console.Error.WriteLine("Error: " + (message == null ? "Null" : message.ToString()));
        }

        /// <summary>
        /// Draws nothing, unlike Unity, which shows the line in the Scene view; DrawRay and the
        /// Gizmos calls draw nothing too.
        /// </summary>
        public static void DrawLine(Vector3 start, Vector3 end, Color color)
        {
        }

        public static void DrawRay(Vector3 start, Vector3 dir, Color color)
        {
        }
    }

    public static class Gizmos
    {
        public static Color color { get; set; } = Color.white;

        public static void DrawCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireCube(Vector3 center, Vector3 size)
        {
        }

        public static void DrawWireMesh(Mesh mesh, int submeshIndex, Vector3 position, Quaternion rotation, Vector3 scale)
        {
        }
    }
}
