// A plain stand-in for the Unity engine: its value types and static services, with only the
// members that the game's scripts and the example call.
namespace UnityEngine
{
    public struct Vector2Int
    {
        public int x;
        public int y;

        public Vector2Int(int x, int y) { this.x = x; this.y = y; }
    }

    public struct Vector3
    {
        public float x;
        public float y;
        public float z;

        public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
    }

    public struct Quaternion
    {
        public static Quaternion identity => new Quaternion();
    }

    public struct Color
    {
        public float r;
        public float g;
        public float b;
        public float a;

        public Color(float r, float g, float b) { this.r = r; this.g = g; this.b = b; a = 1f; }

        public static Color white => new Color(1f, 1f, 1f);
    }

    public static class Mathf
    {
        public static float MoveTowards(float current, float target, float maxDelta)
        {
            if (System.Math.Abs(target - current) <= maxDelta)
            {
                return target;
            }
            return current + System.Math.Sign(target - current) * maxDelta;
        }
    }

    public static class Random
    {
        private static readonly System.Random _random = new System.Random();

        /// <summary>An int from min up to, not including, max.</summary>
        public static int Range(int min, int max) { return _random.Next(min, max); }
    }

    public static class Time
    {
        /// <summary>The length of the running frame, set by the frame loop.</summary>
        public static float deltaTime { get; internal set; }
    }

    public static class Debug
    {
        public static void LogError(object message) { System.Console.Error.WriteLine(message); }
    }

    public static class Application
    {
        /// <summary>Ends the frame loop, as the player closing would.</summary>
        public static void Quit() { Engine.QuitRequested = true; }
    }
}
