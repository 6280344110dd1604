// Stand-in for UnityEngine.Time (Unity engine, not available outside the editor): a fixed 1/60 s step per EngineHost.RunFrame.
using System.Diagnostics;

namespace UnityEngine
{
    /// <summary>
    /// Game time advances a fixed 1/60 s per frame, unlike Unity's measured deltaTime.
    /// </summary>
    public static class Time
    {
        private const float Step = 1f / 60f;
        private static readonly Stopwatch clock = Stopwatch.StartNew();
        private static float elapsed;
        private static int frames;

        public static float time => elapsed;

        public static float deltaTime => Step;

        public static int frameCount => frames;

        public static float realtimeSinceStartup => (float)clock.Elapsed.TotalSeconds;

        internal static void BeginFrame()
        {
            frames++;
        }

        internal static void EndFrame()
        {
            elapsed += Step;
        }

        internal static void Reset()
        {
            elapsed = 0f;
            frames = 0;
        }
    }
}
