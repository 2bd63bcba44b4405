// Stand-in for the game's engine (its UnityEngine namespace), not the engine: only what the mod calls.
namespace UnityEngine
{
    public struct Rect { }

    public static class Mathf
    {
        public static float Round(float f) => (float)Math.Round(f);

        public static float Clamp(float value, float min, float max) => Math.Max(min, Math.Min(max, value));
    }
}
