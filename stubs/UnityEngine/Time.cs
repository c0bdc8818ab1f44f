// Stand-in for the Unity engine (UnityEngine.Time): the frame clock that PlayerLoop advances.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        private static readonly Stopwatch Clock = Stopwatch.StartNew();
        private static float _deltaTime;
        internal static bool InFixedStep;

        /// <summary>
        /// Read inside FixedUpdate this still gives the frame's time here, while Unity returns
        /// Time.fixedTime there.
        /// </summary>
        public static float time { get; private set; }
        public static float deltaTime => InFixedStep ? fixedDeltaTime : _deltaTime;
        public static float fixedDeltaTime { get; set; } = 0.02f;
        public static float maximumDeltaTime { get; set; } = 1f / 3f;
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup => (float)Clock.Elapsed.TotalSeconds;

        internal static void BeginFrame(float delta)
        {
            _deltaTime = delta;
            time += delta;
            frameCount++;
        }
    }
}
