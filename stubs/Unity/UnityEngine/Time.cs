/* Stand-in for UnityEngine.Time: the simulated clock of the player loop (EngineHost). Each frame
   advances unscaled time by EngineHost.FrameStep and scaled time by that times timeScale;
   realtimeSinceStartup follows the simulated unscaled clock, so nothing depends on the wall clock. */
namespace UnityEngine
{
    public static class Time
    {
        public static float time => (float)EngineHost.s_time;
        public static float deltaTime => EngineHost.s_deltaTime;
        public static float unscaledTime => (float)EngineHost.s_unscaledTime;
        public static float realtimeSinceStartup => (float)EngineHost.s_unscaledTime;
        public static double realtimeSinceStartupAsDouble => EngineHost.s_unscaledTime;
        public static int frameCount => EngineHost.s_frameCount;
        public static float timeScale { get; set; } = 1f;
    }
}
