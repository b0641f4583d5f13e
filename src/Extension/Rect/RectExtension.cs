/*
 * Gives the smallest rectangle covering both inputs, from their per-axis minimum corners and
 * maximum corners.
 */
using UnityEngine;

namespace live2d.Euclid.Extension.Rect {
	internal static class RectExtension {
		public static UnityEngine.Rect United(this UnityEngine.Rect lhs, UnityEngine.Rect rhs) {
			Vector2 min = Vector2.Min(lhs.min, rhs.min);
			Vector2 max = Vector2.Max(lhs.max, rhs.max);
			return UnityEngine.Rect.MinMaxRect(min.x, min.y, max.x, max.y);
		}
	}
}
