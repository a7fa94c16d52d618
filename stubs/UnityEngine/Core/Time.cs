// Stand-in for Unity's Time: advances by a fixed step each frame, so that runs repeat.
namespace UnityEngine
{
    public static class Time
    {
        public const float Step = 1f / 30f;

        public static float deltaTime { get; private set; }

        public static float time { get; private set; }

        public static int frameCount { get; private set; }

        // Simulated too: the same run gives the same times.
        public static float realtimeSinceStartup
        {
            get { return time; }
        }

        internal static void Advance()
        {
            frameCount++;
            deltaTime = Step;
            time += Step;
        }

        internal static void Reset()
        {
            frameCount = 0;
            deltaTime = 0f;
            time = 0f;
        }
    }
}
