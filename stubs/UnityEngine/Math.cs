// Stand-in for the Unity engine (not Unity): vectors, rotations, Mathf and Random, only as far as the game's scripts, the example and the tests call them.
using System;
using System.Globalization;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;

		public Vector2 (float x, float y) { this.x = x; this.y = y; }

		public static implicit operator Vector3 (Vector2 v) { return new Vector3(v.x, v.y); }
	}

	public struct Vector3 {
		public float x, y, z;

		public static readonly Vector3 zero = new Vector3(0, 0), up = new Vector3(0, 1), right = new Vector3(1, 0), forward = new Vector3(0, 0, 1);

		public Vector3 (float x, float y, float z = 0) { this.x = x; this.y = y; this.z = z; }

		public float magnitude { get { return (float)Math.Sqrt(SqrMagnitude(this)); } }

		public static Vector3 operator + (Vector3 a, Vector3 b) { return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator - (Vector3 a, Vector3 b) { return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator - (Vector3 a) { return -1 * a; }
		public static Vector3 operator * (float f, Vector3 a) { return new Vector3(a.x * f, a.y * f, a.z * f); }
		public static Vector3 operator * (Vector3 a, float f) { return f * a; }
		public static Vector3 operator / (Vector3 a, float f) { return (1 / f) * a; }

		public static float SqrMagnitude (Vector3 a) { return a.x * a.x + a.y * a.y + a.z * a.z; }
		public static float Distance (Vector3 a, Vector3 b) { return (a - b).magnitude; }
		public static Vector3 Cross (Vector3 a, Vector3 b) { return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }

		public static Vector3 ClampMagnitude (Vector3 v, float max) {
			float m = v.magnitude;
			return m > max ? v * (max / m) : v;
		}

		public static Vector3 SmoothDamp (Vector3 current, Vector3 target, ref Vector3 velocity, float smoothTime) {
			return new Vector3(Mathf.SmoothDamp(current.x, target.x, ref velocity.x, smoothTime),
				Mathf.SmoothDamp(current.y, target.y, ref velocity.y, smoothTime),
				Mathf.SmoothDamp(current.z, target.z, ref velocity.z, smoothTime));
		}

		public override string ToString () {
			return string.Format(CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z);
		}
	}

	public struct Quaternion {
		public float x, y, z, w;

		public static readonly Quaternion identity = new Quaternion(0, 0, 0, 1);

		public Quaternion (float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion operator * (Quaternion a, Quaternion b) {
			return new Quaternion(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y - a.x * b.z + a.y * b.w + a.z * b.x,
				a.w * b.z + a.x * b.y - a.y * b.x + a.z * b.w,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}

		public static Vector3 operator * (Quaternion q, Vector3 v) {
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = 2 * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}

		public static Quaternion Inverse (Quaternion q) { return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		internal static Quaternion Axis (float degrees, Vector3 axis) {
			float h = degrees * Mathf.Deg2Rad / 2, s = Mathf.Sin(h) / axis.magnitude;
			return new Quaternion(axis.x * s, axis.y * s, axis.z * s, (float)Math.Cos(h));
		}

		// Unity's order: z first, then x, then y
		public static Quaternion Euler (Vector3 e) {
			return Axis(e.y, Vector3.up) * Axis(e.x, Vector3.right) * Axis(e.z, Vector3.forward);
		}

		public Vector3 eulerAngles {
			get {
				float ex = (float)Math.Asin(Mathf.Clamp(2 * (w * x - y * z), -1, 1));
				return new Vector3(Degrees(ex), Degrees(Mathf.Atan2(2 * (x * z + w * y), 1 - 2 * (x * x + y * y))), Degrees(Mathf.Atan2(2 * (x * y + w * z), 1 - 2 * (x * x + z * z))));
			}
		}

		static float Degrees (float radians) {
			float d = radians * Mathf.Rad2Deg % 360;
			return d < 0 ? d + 360 : d;
		}

		public static Quaternion LookRotation (Vector3 forward) {
			float m = forward.magnitude;
			if (m == 0) return identity;
			return Euler(new Vector3(-(float)Math.Asin(forward.y / m) * Mathf.Rad2Deg, Mathf.Atan2(forward.x, forward.z) * Mathf.Rad2Deg));
		}

		// normalised blend along the shorter way
		public static Quaternion Slerp (Quaternion a, Quaternion b, float t) {
			// The angle does not move evenly with t, unlike Unity's spherical blend.
			t = Mathf.Clamp(t, 0, 1);
			float u = a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w < 0 ? -t : t;
			Quaternion q = new Quaternion(a.x * (1 - t) + b.x * u, a.y * (1 - t) + b.y * u, a.z * (1 - t) + b.z * u, a.w * (1 - t) + b.w * u);
			float n = (float)Math.Sqrt(q.x * q.x + q.y * q.y + q.z * q.z + q.w * q.w);
			return new Quaternion(q.x / n, q.y / n, q.z / n, q.w / n);
		}
	}

	public static class Mathf {
		public const float Rad2Deg = 57.29578f, Deg2Rad = 0.01745329f;

		public static float Abs (float f) { return Math.Abs(f); }
		public static float Max (float a, float b) { return Math.Max(a, b); }
		public static float Sin (float f) { return (float)Math.Sin(f); }
		public static float Atan2 (float y, float x) { return (float)Math.Atan2(y, x); }
		public static int RoundToInt (float f) { return (int)Math.Round(f); }
		public static float Clamp (float v, float min, float max) { return v < min ? min : v > max ? max : v; }
		public static float Lerp (float a, float b, float t) { return a + (b - a) * Clamp(t, 0, 1); }

		// a critically damped spring, solved exactly over one frame
		public static float SmoothDamp (float current, float target, ref float velocity, float smoothTime) {
			// No maximum speed, no floor on smoothTime and no guard against passing the target,
			// all of which Unity's version has; a smoothTime of 0 divides by zero here.
			float o = 2 / smoothTime, e = (float)Math.Exp(-o * Time.deltaTime), c = current - target, t = (velocity + o * c) * Time.deltaTime;
			velocity = (velocity - o * t) * e;
			return target + (c + t) * e;
		}

		// not Perlin's noise: a smooth wave in [0, 1], enough for the plane's rocking
		public static float PerlinNoise (float x, float y) {
			return 0.5f + 0.25f * (Sin(x * 1.7f + Sin(y * 1.3f)) * Sin(x * 0.6f + 1) + Sin(y * 2.1f + Sin(x * 0.9f)) * Sin(y * 0.7f + 2));
		}
	}

	public static class Random {
		static System.Random random = new System.Random();

		/// <summary>
		/// A seed gives a different sequence from Unity's generator, so seeded runs repeat only
		/// under this stub.
		/// </summary>
		public static void InitState (int seed) { random = new System.Random(seed); }

		public static float value { get { return (float)random.NextDouble(); } }

		public static int Range (int min, int max) { return random.Next(min, max); }

		public static float Range (float min, float max) { return min + (max - min) * value; }

		public static Vector2 insideUnitCircle {
			get {
				float a = Range(0, 2 * (float)Math.PI), d = (float)Math.Sqrt(value);
				return new Vector2(d * (float)Math.Cos(a), d * Mathf.Sin(a));
			}
		}
	}
}
