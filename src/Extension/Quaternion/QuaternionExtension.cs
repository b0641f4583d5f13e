/*
 * Mirrors a rotation across the X axis by negating its x and w components.
 */
using UnityEngine;

namespace live2d.Euclid.Extension.Quaternion {
	internal static class QuaternionExtension {
		public static UnityEngine.Quaternion ConvertLR(this UnityEngine.Quaternion q) { return new UnityEngine.Quaternion(-q.x, q.y, q.z, -q.w); }
	}
}
