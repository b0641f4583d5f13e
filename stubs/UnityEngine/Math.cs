// Part of the stand-in for the Unity engine (see Object.cs): the maths types, with Unity's
// conventions (left-handed, y up, degrees in the API, column-major matrices).
using System;

namespace UnityEngine {
	public static class Mathf {
		public const float PI = (float)Math.PI;
		public const float Deg2Rad = PI / 180f;
		public const float Rad2Deg = 180f / PI;

		public static float Sin(float f) { return (float)Math.Sin(f); }
		public static float Asin(float f) { return (float)Math.Asin(f); }
		public static float Atan2(float y, float x) { return (float)Math.Atan2(y, x); }
		public static float Min(float a, float b) { return Math.Min(a, b); }
	}

	public struct Vector2 {
		public float x;
		public float y;

		public Vector2(float x, float y) { this.x = x; this.y = y; }

		public static Vector2 Min(Vector2 lhs, Vector2 rhs) { return new Vector2(Math.Min(lhs.x, rhs.x), Math.Min(lhs.y, rhs.y)); }
		public static Vector2 Max(Vector2 lhs, Vector2 rhs) { return new Vector2(Math.Max(lhs.x, rhs.x), Math.Max(lhs.y, rhs.y)); }
		public void Scale(Vector2 scale) { x *= scale.x; y *= scale.y; }

		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.x - b.x, a.y - b.y); }
		public static implicit operator Vector2(Vector3 v) { return new Vector2(v.x, v.y); }
		public static implicit operator Vector3(Vector2 v) { return new Vector3(v.x, v.y, 0); }

		public override string ToString() { return string.Format("({0:F2}, {1:F2})", x, y); }
	}

	public struct Vector3 {
		public float x;
		public float y;
		public float z;

		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }

		/// <summary>
		/// A vector too short to normalize gives zero.
		/// </summary>
		public Vector3 normalized {
			get {
				float length = magnitude;
				return length > 1e-5f ? this / length : zero;
			}
		}

		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static float Dot(Vector3 a, Vector3 b) { return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static float Distance(Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Scale(Vector3 a, Vector3 b) { return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator -(Vector3 a) { return new Vector3(-a.x, -a.y, -a.z); }
		public static Vector3 operator *(Vector3 a, float d) { return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator *(float d, Vector3 a) { return a * d; }
		public static Vector3 operator /(Vector3 a, float d) { return new Vector3(a.x / d, a.y / d, a.z / d); }

		public override string ToString() { return string.Format("({0:F2}, {1:F2}, {2:F2})", x, y, z); }
	}

	public struct Vector4 {
		public float x;
		public float y;
		public float z;
		public float w;

		public Vector4(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Vector4 operator /(Vector4 a, float d) { return new Vector4(a.x / d, a.y / d, a.z / d, a.w / d); }
		public static implicit operator Vector4(Vector3 v) { return new Vector4(v.x, v.y, v.z, 0); }
	}

	public struct Quaternion {
		public float x;
		public float y;
		public float z;
		public float w;

		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		public static Quaternion operator *(Quaternion a, Quaternion b) {
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator *(Quaternion rotation, Vector3 point) {
			var u = new Vector3(rotation.x, rotation.y, rotation.z);
			var t = 2f * Vector3.Cross(u, point);
			return point + rotation.w * t + Vector3.Cross(u, t);
		}

		public static Quaternion Inverse(Quaternion rotation) { return new Quaternion(-rotation.x, -rotation.y, -rotation.z, rotation.w); }

		static Quaternion AngleAxis(float degrees, Vector3 axis) {
			float half = degrees * Mathf.Deg2Rad * 0.5f;
			float s = (float)Math.Sin(half);
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(half));
		}

		/// <summary>
		/// Turns z degrees about z, then x about x, then y about y.
		/// </summary>
		public static Quaternion Euler(float x, float y, float z) {
			return AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, new Vector3(0, 0, 1));
		}
		public static Quaternion Euler(Vector3 euler) { return Euler(euler.x, euler.y, euler.z); }

		static float Degrees(double radians) {
			float degrees = (float)(radians * Mathf.Rad2Deg) % 360f;
			degrees = degrees < 0 ? degrees + 360f : degrees;
			return degrees >= 360f ? 0f : degrees;
		}

		/// <summary>
		/// The angles of Euler, each in [0, 360).
		/// </summary>
		public Vector3 eulerAngles {
			get {
				var m = Matrix4x4.Rotate(this);
				float sinX = Math.Max(-1f, Math.Min(1f, -m[1, 2]));
				if (Math.Abs(sinX) < 0.9999f) {
					return new Vector3(Degrees(Math.Asin(sinX)), Degrees(Math.Atan2(m[0, 2], m[2, 2])), Degrees(Math.Atan2(m[1, 0], m[1, 1])));
				}
				return new Vector3(Degrees(Math.Asin(sinX)), Degrees(Math.Atan2(-m[2, 0], m[0, 0])), 0);
			}
			set { this = Euler(value); }
		}

		/// <summary>
		/// Looks along view with Vector3.up as up; a zero vector gives identity.
		/// </summary>
		public void SetLookRotation(Vector3 view) {
			var forward = view.normalized;
			if (forward.magnitude == 0) { this = identity; return; }
			var right = Vector3.Cross(Vector3.up, forward).normalized;
			if (right.magnitude == 0) { right = Vector3.right; }
			var up = Vector3.Cross(forward, right);
			float m00 = right.x, m01 = up.x, m02 = forward.x;
			float m10 = right.y, m11 = up.y, m12 = forward.y;
			float m20 = right.z, m21 = up.z, m22 = forward.z;
			float trace = m00 + m11 + m22;
			if (trace > 0) {
				float s = (float)Math.Sqrt(trace + 1f) * 2f;
				this = new Quaternion((m21 - m12) / s, (m02 - m20) / s, (m10 - m01) / s, s / 4f);
			} else if (m00 > m11 && m00 > m22) {
				float s = (float)Math.Sqrt(1f + m00 - m11 - m22) * 2f;
				this = new Quaternion(s / 4f, (m01 + m10) / s, (m02 + m20) / s, (m21 - m12) / s);
			} else if (m11 > m22) {
				float s = (float)Math.Sqrt(1f + m11 - m00 - m22) * 2f;
				this = new Quaternion((m01 + m10) / s, s / 4f, (m12 + m21) / s, (m02 - m20) / s);
			} else {
				float s = (float)Math.Sqrt(1f + m22 - m00 - m11) * 2f;
				this = new Quaternion((m02 + m20) / s, (m12 + m21) / s, s / 4f, (m10 - m01) / s);
			}
		}
	}

	/// <summary>
	/// Column-major, as Unity's: the single index is row + column * 4.
	/// </summary>
	public unsafe struct Matrix4x4 {
		fixed float m[16];

		/// <summary>
		/// A fixed buffer has no bounds check, so an index outside 0 to 15 is not caught here,
		/// unlike Unity, which throws IndexOutOfRangeException.
		/// </summary>
		public float this[int index] {
			get { return m[index]; }
			set { m[index] = value; }
		}

		/// <summary>
		/// A row or column outside 0 to 3 is not caught here either, unlike Unity, which throws
		/// IndexOutOfRangeException.
		/// </summary>
		public float this[int row, int column] {
			get { return m[row + column * 4]; }
			set { m[row + column * 4] = value; }
		}

		public static Matrix4x4 zero { get { return new Matrix4x4(); } }

		public Vector4 GetRow(int i) { return new Vector4(this[i, 0], this[i, 1], this[i, 2], this[i, 3]); }

		public void SetRow(int i, Vector4 v) {
			this[i, 0] = v.x;
			this[i, 1] = v.y;
			this[i, 2] = v.z;
			this[i, 3] = v.w;
		}

		public void SetColumn(int i, Vector4 v) {
			this[0, i] = v.x;
			this[1, i] = v.y;
			this[2, i] = v.z;
			this[3, i] = v.w;
		}

		public static Matrix4x4 operator *(Matrix4x4 lhs, Matrix4x4 rhs) {
			var result = new Matrix4x4();
			for (int row = 0; row < 4; row++) {
				for (int column = 0; column < 4; column++) {
					float sum = 0;
					for (int k = 0; k < 4; k++) { sum += lhs[row, k] * rhs[k, column]; }
					result[row, column] = sum;
				}
			}
			return result;
		}

		public static Matrix4x4 Rotate(Quaternion q) {
			var r = new Matrix4x4();
			r[0, 0] = 1 - 2 * (q.y * q.y + q.z * q.z);
			r[0, 1] = 2 * (q.x * q.y - q.w * q.z);
			r[0, 2] = 2 * (q.x * q.z + q.w * q.y);
			r[1, 0] = 2 * (q.x * q.y + q.w * q.z);
			r[1, 1] = 1 - 2 * (q.x * q.x + q.z * q.z);
			r[1, 2] = 2 * (q.y * q.z - q.w * q.x);
			r[2, 0] = 2 * (q.x * q.z - q.w * q.y);
			r[2, 1] = 2 * (q.y * q.z + q.w * q.x);
			r[2, 2] = 1 - 2 * (q.x * q.x + q.y * q.y);
			r[3, 3] = 1;
			return r;
		}

		public static Matrix4x4 TRS(Vector3 position, Quaternion rotation, Vector3 scale) {
			var r = Rotate(rotation);
			r.SetColumn(0, r.GetColumn(0) * scale.x);
			r.SetColumn(1, r.GetColumn(1) * scale.y);
			r.SetColumn(2, r.GetColumn(2) * scale.z);
			r.SetColumn(3, new Vector4(position.x, position.y, position.z, 1));
			return r;
		}

		/// <summary>
		/// This helper is private and gives only the top three rows as a Vector3, unlike Unity's
		/// public GetColumn, which returns all four rows as a Vector4.
		/// </summary>
		Vector3 GetColumn(int i) { return new Vector3(this[0, i], this[1, i], this[2, i]); }

		public Vector3 MultiplyPoint3x4(Vector3 point) {
			return new Vector3(
				this[0, 0] * point.x + this[0, 1] * point.y + this[0, 2] * point.z + this[0, 3],
				this[1, 0] * point.x + this[1, 1] * point.y + this[1, 2] * point.z + this[1, 3],
				this[2, 0] * point.x + this[2, 1] * point.y + this[2, 2] * point.z + this[2, 3]);
		}
	}

	public struct Rect {
		public float x { get; set; }
		public float y { get; set; }
		public float width { get; set; }
		public float height { get; set; }

		public Rect(float x, float y, float width, float height) : this() {
			this.x = x;
			this.y = y;
			this.width = width;
			this.height = height;
		}

		public Vector2 position { get { return new Vector2(x, y); } }
		public Vector2 size { get { return new Vector2(width, height); } }
		public Vector2 min { get { return new Vector2(Math.Min(x, x + width), Math.Min(y, y + height)); } }
		public Vector2 max { get { return new Vector2(Math.Max(x, x + width), Math.Max(y, y + height)); } }

		public static Rect MinMaxRect(float xmin, float ymin, float xmax, float ymax) { return new Rect(xmin, ymin, xmax - xmin, ymax - ymin); }
	}

	public struct Color {
		public float r;
		public float g;
		public float b;
		public float a;

		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color clear { get { return new Color(0, 0, 0, 0); } }
	}
}
