// Plain stand-in for the Unity engine: Time, following the simulated frames.
namespace UnityEngine
{
    public static class Time
    {
        static float s_TimeScale = 1f;

        public static float deltaTime
        {
            get { return EngineHost.DeltaTime * s_TimeScale; }
        }

        public static float unscaledDeltaTime
        {
            get { return EngineHost.DeltaTime; }
        }

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float time { get; private set; }

        /// <summary>
        /// Sums the simulated unscaled frame steps, where Unity reads the real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }

        internal static void BeginFrame()
        {
            time += deltaTime;
            realtimeSinceStartup += unscaledDeltaTime;
        }

        internal static void Reset()
        {
            s_TimeScale = 1f;
            time = 0f;
            realtimeSinceStartup = 0f;
        }
    }
}
