/*
 * Component-wise Vector3 scaling and division, plus tests for vectors whose every component is the
 * same infinity.
 */
using UnityEngine;

namespace TaldaRio.Extensions
{
	internal static class VectorExt
	{
		/// <summary>
		/// Multiply by the specified scale.
		/// </summary>
		/// <returns>The vector scaled.</returns>
		/// <param name="v">V.</param>
		/// <param name="scale">Scale.</param>
		public static Vector3 Scaled(this Vector3 v, Vector3 scale)
		{
			return new Vector3(v.x * scale.x, v.y * scale.y, v.z * scale.z);
		}

		/// <summary>
		/// Each component is divided separately, and a zero scale component yields 0 rather than
		/// infinity or NaN. For example, (4,6,1) over (2,0,1) gives (2,0,1).
		/// </summary>
		public static Vector3 ScaledInverse(this Vector3 v, Vector3 scale) {
			return new Vector3(scale.x == 0f ? 0f : v.x / scale.x,
												 scale.y == 0f ? 0f : v.y / scale.y,
												  scale.z == 0f ? 0f : v.z / scale.z);
		}

		/// <summary>
		/// This is true only when every component is negative infinity; a single infinite component
		/// returns false.
		/// </summary>
		public static bool IsNegativeInfinity(this Vector2 v) {
			return float.IsNegativeInfinity(v.x) && float.IsNegativeInfinity(v.y);
		}

		public static bool IsPositiveInfinity(this Vector2 v) {
			return float.IsPositiveInfinity(v.x) && float.IsPositiveInfinity(v.y);
		}

		public static bool IsNegativeInfinity(this Vector3 v) {
			return float.IsNegativeInfinity(v.x) && float.IsNegativeInfinity(v.y) && float.IsNegativeInfinity(v.z)
				;
		}

		public static bool IsPositiveInfinity(this Vector3 v) {
			return float.IsPositiveInfinity(v.x) && float.IsPositiveInfinity(v.y) && float.IsPositiveInfinity(v.z)
				;
		}


	}
}
