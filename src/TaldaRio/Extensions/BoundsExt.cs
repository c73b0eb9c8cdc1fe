using UnityEngine;

namespace TaldaRio.Extensions
{
    /// <summary>
    /// 2D geometry on the x/y plane (z is ignored).
    /// </summary>
    public static class BoundsExt
    {
        public static bool Contains2D(this Bounds bounds, Vector3 point)
        {
            return point.x >= bounds.min.x && point.x <= bounds.max.x && point.y >= bounds.min.y && point.y <= bounds.max.y;
        }

        public static bool Contains2D(this Rect rect, Vector3 point)
        {
            return rect.Contains(new Vector2(point.x, point.y));
        }

        public static bool ContainsOther2D(this Bounds bounds, Bounds other)
        {
            return bounds.Contains2D(other.min) && bounds.Contains2D(other.max);
        }

        /// <summary>
        /// Turns the transform about z so that its x axis points at the target.
        /// </summary>
        public static void LookAt2D(this Transform transform, Vector3 target)
        {
            Vector3 dir = target - transform.position;
            transform.rotation = Quaternion.Euler(0f, 0f, Mathf.Atan2(dir.y, dir.x) * Mathf.Rad2Deg);
        }

        /// <summary>
        /// Angle in degrees from one direction to the other about z, positive counterclockwise.
        /// </summary>
        public static float AngleSigned(this Vector3 from, Vector3 to)
        {
            return Mathf.Atan2(from.x * to.y - from.y * to.x, from.x * to.x + from.y * to.y) * Mathf.Rad2Deg;
        }
    }
}
