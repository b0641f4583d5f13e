/*
 * Gives per-component reciprocals of vectors and mirrors vectors across the X axis by negating
 * only x.
 */
using UnityEngine;

namespace live2d.Euclid.Extension.Vector {
	internal static class VectorExtension {
		/// <summary>
		/// A zero component yields infinity under float division rather than an exception.
		/// </summary>
		public static Vector2 Inverted(this Vector2 v) { return new Vector2(1f / v.x, 1f / v.y); }
		public static Vector3 Inverted(this Vector3 v) { return new Vector3(1f / v.x, 1f / v.y, 1f / v.z); }
		public static Vector4 Inverted(this Vector4 v) { return new Vector4(1f / v.x, 1f / v.y, 1f / v.z, 1f / v.w); }

		public static Vector2 ConvertLR(this Vector2 v) { return new Vector2(-v.x, v.y); }
		public static Vector3 ConvertLR(this Vector3 v) { return new Vector3(-v.x, v.y, v.z); }
		/// <summary>
		/// For Vector4 only x flips, so w keeps its value.
		/// </summary>
		public static Vector4 ConvertLR(this Vector4 v) { return new Vector4(-v.x, v.y, v.z, v.w); }
	}
}
