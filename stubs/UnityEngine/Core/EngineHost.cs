// Plain stand-in for the Unity engine: EngineHost, what the host program and the tests drive the engine through.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public static class EngineHost
    {
        public static float DeltaTime { get; set; } = 1f / 60f;

        public static bool QuitRequested { get; internal set; }

        public static string ActiveSceneName
        {
            get { return CoreEngine.s_ActiveScene.Name; }
        }

        public static IReadOnlyList<(string kind, Rect rect, string text)> GuiRecords
        {
            get { return GUI.s_LastFrame; }
        }

        public static IReadOnlyList<Exception> Exceptions
        {
            get { return CoreEngine.s_Exceptions; }
        }

        public static void RegisterScene(string name, Action build)
        {
            CoreEngine.s_Scenes[name] = build ?? throw new ArgumentNullException(nameof(build));
        }

        public static void LoadScene(string name)
        {
            CoreEngine.s_PendingLoad = null;
            CoreEngine.s_PendingAsync = null;
            CoreEngine.LoadSceneNow(name, false);
        }

        public static void OpenForEdit(string name)
        {
            CoreEngine.s_PendingLoad = null;
            CoreEngine.s_PendingAsync = null;
            CoreEngine.LoadSceneNow(name, true);
        }

        public static void Frame()
        {
            CoreEngine.RunFrame();
        }

        // One frame with the host's UI input (a click, a choice) delivered just before Update, as
        // Unity's event system does.
        public static void Frame(Action input)
        {
            CoreEngine.s_Input = input;
            CoreEngine.RunFrame();
        }

        public static void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                CoreEngine.RunFrame();
            }
        }

        public static T Asset<T>(Func<T> build)
        {
            CoreEngine.s_AssetDepth++;
            CoreEngine.s_Hold++;
            try
            {
                return build();
            }
            finally
            {
                CoreEngine.s_Hold--;
                CoreEngine.s_AssetDepth--;
            }
        }

        public static void RegisterResource(string path, Object o)
        {
            CoreEngine.s_Resources[path] = o;
        }

        public static void SetKey(KeyCode key, bool held)
        {
            Input.SetKey(key, held);
        }

        public static void SetAxis(string name, float value)
        {
            Input.SetAxis(name, value);
        }

        public static void SetMousePosition(Vector3 position)
        {
            Input.SetMousePosition(position);
        }

        public static GameObject[] SceneRoots()
        {
            return CoreEngine.Roots(CoreEngine.s_ActiveScene);
        }

        public static void Reset()
        {
            CoreEngine.Reset();
            CorePrimitives.Reset();
            GfxFrame.Reset();
            Time.Reset();
            Input.Reset();
            Cursor.Reset();
            GUI.Reset();
            PlayerPrefs.Reset();
            Gizmos.color = Color.white;
            DeltaTime = 1f / 60f;
            QuitRequested = false;
        }
    }
}
