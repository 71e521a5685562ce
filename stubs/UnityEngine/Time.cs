// Stand-in for UnityEngine's Time (the engine is not rebuilt): frame time advanced by PlayerLoop; realtimeSinceStartup is wall-clock.
using System.Diagnostics;

namespace UnityEngine
{
    public static class Time
    {
        static readonly Stopwatch Clock = Stopwatch.StartNew();

        public static float timeScale { get; set; } = 1f;
        public static float deltaTime { get; private set; }
        public static float unscaledDeltaTime { get; private set; }
        public static float time { get; private set; }
        public static float unscaledTime { get; private set; }
        public static int frameCount { get; private set; }
        public static float realtimeSinceStartup { get { return (float)Clock.Elapsed.TotalSeconds; } }

        internal static void Advance(float step)
        {
            frameCount++;
            unscaledDeltaTime = step;
            unscaledTime += step;
            // deltaTime is step times timeScale with no cap here, unlike Unity, which limits it to
            // maximumDeltaTime.
            deltaTime = step * timeScale;
            time += deltaTime;
        }
    }
}
