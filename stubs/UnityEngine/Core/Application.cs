// Plain stand-in for the Unity engine: Application (play or edit mode, quit request).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isPlaying
        {
            get { return !CoreEngine.s_EditMode; }
        }

        public static void Quit()
        {
            EngineHost.QuitRequested = true;
        }
    }
}
