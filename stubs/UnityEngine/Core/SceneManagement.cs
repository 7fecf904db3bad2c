// Plain stand-in for the Unity engine: SceneManager, Scene and AsyncOperation (scenes are builders registered by the host).
using UnityEngine.SceneManagement;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal readonly SceneData m_Data;

        internal Scene(SceneData data)
        {
            m_Data = data;
        }

        public string name
        {
            get { return m_Data?.Name; }
        }
    }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName)
        {
            if (CoreEngine.RequestLoad(sceneName))
            {
                CoreEngine.s_PendingLoad = sceneName;
            }
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!CoreEngine.RequestLoad(sceneName))
            {
                return null;
            }
            var op = new AsyncOperation(sceneName);
            CoreEngine.s_PendingAsync = op;
            return op;
        }
    }
}

namespace UnityEngine
{
    public class AsyncOperation
    {
        internal readonly string m_SceneName;
        internal int m_Frames;
        internal float m_Progress;

        internal AsyncOperation(string sceneName)
        {
            m_SceneName = sceneName;
        }

        public float progress
        {
            get { return m_Progress; }
        }
    }
}
