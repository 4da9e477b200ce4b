// Stand-in for the Unity engine: Time on a fixed 1/60 s frame clock (EngineLoop advances it).
namespace UnityEngine
{
    public sealed partial class Time
    {
        internal const float FrameLength = 1f / 60f;
        private static float s_timeScale = 1f;
        internal static float s_deltaTime;
        internal static float s_unscaledDeltaTime;
        internal static float s_time;
        internal static float s_realtime;
        internal static float s_timeSinceLevelLoad;
        internal static int s_frameCount;
        internal static bool s_inFixedUpdate;

        public static float deltaTime { get { return s_inFixedUpdate ? fixedDeltaTime : s_deltaTime; } }
        /// <summary>
        /// This stub returns the last frame's scaled delta with no smoothing, while Unity averages
        /// it over recent frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_deltaTime; } }
        public static float unscaledDeltaTime { get { return s_unscaledDeltaTime; } }
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float time { get { return s_time; } }
        public static float timeSinceLevelLoad { get { return s_timeSinceLevelLoad; } }
        /// <summary>Advances with the frame clock, unscaled.</summary>
        public static float realtimeSinceStartup { get { return s_realtime; } }
        public static int frameCount { get { return s_frameCount; } }

        public static float timeScale
        {
            get { return s_timeScale; }
            set { s_timeScale = value < 0f ? 0f : value; }
        }

        internal static void Advance()
        {
            s_frameCount++;
            s_unscaledDeltaTime = FrameLength;
            s_deltaTime = FrameLength * s_timeScale;
            s_time += s_deltaTime;
            s_timeSinceLevelLoad += s_deltaTime;
            s_realtime += FrameLength;
        }

        internal static void ResetClock()
        {
            s_timeScale = 1f;
            fixedDeltaTime = 0.02f;
            s_deltaTime = 0f;
            s_unscaledDeltaTime = 0f;
            s_time = 0f;
            s_realtime = 0f;
            s_timeSinceLevelLoad = 0f;
            s_frameCount = 0;
            s_inFixedUpdate = false;
        }
    }
}
