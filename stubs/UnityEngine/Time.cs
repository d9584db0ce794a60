// Stand-in for the Unity engine (UnityEngine.Time): game and real time, advanced by EngineLoop.Frame.
namespace UnityEngine
{
    public static class Time
    {
        static float s_Time, s_DeltaTime, s_FixedTime;
        static float s_TimeScale = 1f;
        static float s_FixedDeltaTime = 0.02f;
        internal static float s_LevelLoadTime;
        internal static bool s_InFixedStep;

        public static float time { get { return s_InFixedStep ? s_FixedTime : s_Time; } }
        public static double timeAsDouble { get { return time; } }
        public static float deltaTime { get { return s_InFixedStep ? s_FixedDeltaTime : s_DeltaTime; } }
        public static float unscaledTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float fixedTime { get { return s_FixedTime; } }
        public static float fixedUnscaledTime { get; private set; }
        public static float fixedUnscaledDeltaTime { get { return s_FixedDeltaTime; } }
        /// <summary>
        /// Unsmoothed here: the last frame's scaled delta, unlike Unity, which smooths deltaTime
        /// across frames.
        /// </summary>
        public static float smoothDeltaTime { get { return s_DeltaTime; } }
        /// <summary>
        /// Counts only the dt given to Advance, whereas Unity reads a real clock.
        /// </summary>
        public static float realtimeSinceStartup { get; private set; }
        public static double realtimeSinceStartupAsDouble { get { return realtimeSinceStartup; } }
        public static float timeSinceLevelLoad { get { return s_Time - s_LevelLoadTime; } }
        public static int frameCount { get; private set; }
        public static int renderedFrameCount { get { return frameCount; } }
        public static bool inFixedTimeStep { get { return s_InFixedStep; } }
        /// <summary>
        /// Stored only and never read by Advance; in Unity a positive value fixes each frame's step
        /// at 1/captureFramerate.
        /// </summary>
        public static int captureFramerate { get; set; }
        public static float maximumDeltaTime { get; set; } = 0.3333333f;
        public static float maximumParticleDeltaTime { get; set; } = 0.03f;

        public static float timeScale
        {
            get { return s_TimeScale; }
            set { s_TimeScale = value < 0f ? 0f : value; }
        }

        public static float fixedDeltaTime
        {
            get { return s_FixedDeltaTime; }
            set { s_FixedDeltaTime = value < 0.0001f ? 0.0001f : value; }
        }

        internal static void Advance(float dt)
        {
            frameCount++;
            unscaledDeltaTime = dt;
            unscaledTime += dt;
            realtimeSinceStartup += dt;
            float clamped = dt > maximumDeltaTime ? maximumDeltaTime : dt;
            s_DeltaTime = clamped * s_TimeScale;
            s_Time += s_DeltaTime;
        }

        /// True when another fixed step fits before the current game time; advances fixedTime by one step.
        internal static bool NextFixedStep()
        {
            if (s_FixedTime + s_FixedDeltaTime > s_Time + 1e-5f) return false;
            s_FixedTime += s_FixedDeltaTime;
            fixedUnscaledTime += s_FixedDeltaTime;
            return true;
        }

        internal static void Reset()
        {
            s_Time = s_DeltaTime = s_FixedTime = s_LevelLoadTime = 0f;
            s_TimeScale = 1f;
            s_FixedDeltaTime = 0.02f;
            s_InFixedStep = false;
            unscaledTime = unscaledDeltaTime = realtimeSinceStartup = fixedUnscaledTime = 0f;
            frameCount = 0;
            maximumDeltaTime = 0.3333333f;
            captureFramerate = 0;
        }
    }
}
