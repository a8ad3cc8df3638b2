using UnityEngine;

namespace ObroVik
{
    public static class StringExtensions
    {
        /// <summary>
        /// Reads the "x_y" text DebugParam writes, e.g. "1.5_3" gives (1.5, 3).
        /// </summary>
        public static Vector2 PlayerPrefToVector2(this string input)
        {
            string[] parts = input.Split('_');
            return new Vector2(float.Parse(parts[0]), float.Parse(parts[1]));
        }

        /// <summary>
        /// Reads the "x_y_z" text DebugParam writes.
        /// </summary>
        public static Vector3 PlayerPrefToVector3(this string input)
        {
            string[] parts = input.Split('_');
            return new Vector3(float.Parse(parts[0]), float.Parse(parts[1]), float.Parse(parts[2]));
        }
    }
}
