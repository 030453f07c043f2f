using UnityEngine;

namespace MibeMex.Kumo
{
    /// <summary>
    /// Helpers for the round world, whose centre is the origin.
    /// </summary>
    public static class MyExtension
    {
        public static void PositionAroundCenter(this Transform t, float angle, float radius)
        {
            float rad = angle * Mathf.Deg2Rad;
            t.position = new Vector3(Mathf.Cos(rad) * radius, Mathf.Sin(rad) * radius, t.position.z);
        }

        /// <summary>
        /// Turns t about z so that its up points away from the centre.
        /// </summary>
        public static void LookOriginTransform(this Transform t)
        {
            t.eulerAngles = new Vector3(0f, 0f, Mathf.Atan2(t.position.y, t.position.x) * Mathf.Rad2Deg - 90f);
        }

        public static T GetRandom<T>(this T[] array)
        {
            return array[Random.Range(0, array.Length)];
        }
    }
}
