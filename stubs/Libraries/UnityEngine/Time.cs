// Stands in for Unity's engine: Time. The frame loop (Engine.Step) advances it by a fixed step, so runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        public static float time { get; internal set; }
        public static float deltaTime { get; internal set; }
        public static float timeScale { get; set; } = 1f;
        public static int frameCount { get; internal set; }
        /// <summary>Advances by Engine.FixedStep each frame, whatever the time scale.</summary>
        public static float realtimeSinceStartup { get; internal set; }

        internal static void Reset() { time = deltaTime = realtimeSinceStartup = 0; timeScale = 1f; frameCount = 0; }
    }
}
