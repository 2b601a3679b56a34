// Part of the plain Unity engine stand-in: math types (own code, not Unity's).
using System;
using static UnityEngine.Mathf;
using static System.FormattableString;

namespace UnityEngine {
	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y) { this.x = x; this.y = y; }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z) { this.x = x; this.y = y; this.z = z; }
		public static Vector3 zero => new(0, 0, 0);
		public static Vector3 one => new(1, 1, 1);
		public static Vector3 up => new(0, 1, 0);
		public static Vector3 down => new(0, -1, 0);
		public static Vector3 left => new(-1, 0, 0);
		public static Vector3 right => new(1, 0, 0);
		public static Vector3 forward => new(0, 0, 1);
		public static Vector3 back => new(0, 0, -1);
		public float sqrMagnitude => Dot(this, this);
		public float magnitude => Sqrt(Dot(this, this));
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }
		public float this[int i] {
			get => i == 0 ? x : i == 1 ? y : i == 2 ? z : throw new IndexOutOfRangeException();
			set { if (i == 0) x = value; else if (i == 1) y = value; else if (i == 2) z = value; else throw new IndexOutOfRangeException(); }
		}
		public static Vector3 operator +(Vector3 a, Vector3 b) => new(a.x + b.x, a.y + b.y, a.z + b.z);
		public static Vector3 operator -(Vector3 a, Vector3 b) => new(a.x - b.x, a.y - b.y, a.z - b.z);
		public static Vector3 operator -(Vector3 a) => new(-a.x, -a.y, -a.z);
		public static Vector3 operator *(Vector3 a, float d) => new(a.x * d, a.y * d, a.z * d);
		public static Vector3 operator *(float d, Vector3 a) => a * d;
		public static Vector3 operator /(Vector3 a, float d) => new(a.x / d, a.y / d, a.z / d);
		/// <summary>
		/// Vectors count as equal when the squared length of their difference is under 1e-9, so up
		/// to about 3.2e-5 apart. Unity's bound is 1e-5 on the length.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b) => (a - b).sqrMagnitude < 1e-9f;
		public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);
		public override bool Equals(object o) => o is Vector3 v && (x, y, z).Equals((v.x, v.y, v.z));
		public override int GetHashCode() => (x, y, z).GetHashCode();
		public static float Dot(Vector3 a, Vector3 b) => a.x * b.x + a.y * b.y + a.z * b.z;
		public static Vector3 Cross(Vector3 a, Vector3 b) => new(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x);
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t) => a + (b - a) * Clamp01(t);
		public static Vector3 MoveTowards(Vector3 a, Vector3 b, float max) { Vector3 d = b - a; float m = d.magnitude; return m <= max || m == 0 ? b : a + d * (max / m); }
		public static float Distance(Vector3 a, Vector3 b) => (a - b).magnitude;
		public static Vector3 Project(Vector3 v, Vector3 n) { float s = Dot(n, n); return s < 1e-15f ? zero : n * (Dot(v, n) / s); }
		public static Vector3 Scale(Vector3 a, Vector3 b) => new(a.x * b.x, a.y * b.y, a.z * b.z);
		public override string ToString() => Invariant($"({x:F1}, {y:F1}, {z:F1})");
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w) { this.x = x; this.y = y; this.z = z; this.w = w; }
		public static Quaternion identity => new(0, 0, 0, 1);
		public Vector3 eulerAngles { get => Angles(this * Vector3.forward, this * Vector3.right, this * Vector3.up); set => this = Euler(value); }
		// Euler angles (order Z, X, Y) of the rotation whose right, up and forward axes are r, u, f.
		static Vector3 Angles(Vector3 f, Vector3 r, Vector3 u) {
			float h = Sqrt(f.x * f.x + f.z * f.z), x = W(Atan2(-f.y, h));
			return h < 1e-3f ? new(x, W(Atan2(-r.z, r.x)), 0) : new(x, W(Atan2(f.x, f.z)), W(Atan2(r.y, u.y)));
		}
		static float W(float rad) { float d = (rad * Rad2Deg % 360 + 360) % 360; return d >= 360 ? 0 : d; }
		public static Quaternion Euler(Vector3 e) => Euler(e.x, e.y, e.z);
		public static Quaternion Euler(float x, float y, float z) => AngleAxis(y, Vector3.up) * AngleAxis(x, Vector3.right) * AngleAxis(z, Vector3.forward);
		public static Quaternion AngleAxis(float angle, Vector3 axis) {
			Vector3 n = axis.normalized; float h = angle * Deg2Rad / 2, s = Sin(h);
			return n.sqrMagnitude == 0 ? identity : new(n.x * s, n.y * s, n.z * s, Cos(h));
		}
		public static Quaternion LookRotation(Vector3 forward) => LookRotation(forward, Vector3.up);
		public static Quaternion LookRotation(Vector3 forward, Vector3 up) {
			Vector3 f = forward.normalized, r = Vector3.Cross(up, f).normalized;
			// A zero forward gives identity silently here. Unity also gives identity, but logs
			// that the viewing vector is zero.
			if (f.sqrMagnitude == 0) return identity;
			if (r.sqrMagnitude == 0) r = Vector3.Cross(Abs(f.y) < 0.9f ? Vector3.up : new(0, 0, f.y > 0 ? -1 : 1), f).normalized;
			return Euler(Angles(f, r, Vector3.Cross(f, r)));
		}
		public static Quaternion Inverse(Quaternion q) => new(-q.x, -q.y, -q.z, q.w);
		public static float Dot(Quaternion a, Quaternion b) => a.x * b.x + a.y * b.y + a.z * b.z + a.w * b.w;
		public static float Angle(Quaternion a, Quaternion b) { float d = Min(Abs(Dot(a, b)), 1f); return d > 0.999999f ? 0f : Acos(d) * 2 * Rad2Deg; }
		static Quaternion Mix(Quaternion a, Quaternion b, float ka, float kb) {
			Quaternion q = new(a.x * ka + b.x * kb, a.y * ka + b.y * kb, a.z * ka + b.z * kb, a.w * ka + b.w * kb); float m = Sqrt(Dot(q, q));
			return m < 1e-12f ? identity : new(q.x / m, q.y / m, q.z / m, q.w / m);
		}
		public static Quaternion Lerp(Quaternion a, Quaternion b, float t) { t = Clamp01(t); return Mix(a, b, 1 - t, Dot(a, b) < 0 ? -t : t); }
		static Quaternion SlerpU(Quaternion a, Quaternion b, float t) {
			float d = Dot(a, b), sg = d < 0 ? -1 : 1, th = Acos(Min(d * sg, 1)), s = Sin(th);
			return s < 1e-3f ? Mix(a, b, 1 - t, t * sg) : Mix(a, b, Sin((1 - t) * th) / s, Sin(t * th) / s * sg);
		}
		public static Quaternion RotateTowards(Quaternion from, Quaternion to, float maxDegreesDelta) { float a = Angle(from, to); return a == 0 ? to : SlerpU(from, to, Min(1f, maxDegreesDelta / a)); }
		public static Quaternion operator *(Quaternion a, Quaternion b) => new(a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
			a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z, a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x, a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		public static Vector3 operator *(Quaternion q, Vector3 v) {
			Vector3 u = new(q.x, q.y, q.z), t = 2f * Vector3.Cross(u, v);
			return v + q.w * t + Vector3.Cross(u, t);
		}
		public static bool operator ==(Quaternion a, Quaternion b) => Dot(a, b) > 0.999999f;
		public static bool operator !=(Quaternion a, Quaternion b) => !(a == b);
		public override bool Equals(object o) => o is Quaternion q && (x, y, z, w).Equals((q.x, q.y, q.z, q.w));
		public override int GetHashCode() => (x, y, z, w).GetHashCode();
		public override string ToString() => Invariant($"({x:F1}, {y:F1}, {z:F1}, {w:F1})");
	}

	public static class Mathf {
		public const float PI = MathF.PI, Epsilon = float.Epsilon, Deg2Rad = PI / 180f, Rad2Deg = 180f / PI;
		public static float Sin(float f) => MathF.Sin(f);
		public static float Cos(float f) => MathF.Cos(f);
		public static float Acos(float f) => MathF.Acos(f);
		public static float Atan2(float y, float x) => MathF.Atan2(y, x);
		public static float Sqrt(float f) => MathF.Sqrt(f);
		public static float Abs(float f) => MathF.Abs(f);
		public static int Abs(int i) => Math.Abs(i);
		public static float Min(float a, float b) => a < b ? a : b;
		public static int Min(int a, int b) => a < b ? a : b;
		public static float Max(float a, float b) => a > b ? a : b;
		public static int Max(int a, int b) => a > b ? a : b;
		public static float Pow(float f, float p) => MathF.Pow(f, p);
		public static float Floor(float f) => MathF.Floor(f);
		public static float Round(float f) => MathF.Round(f);
		public static int FloorToInt(float f) => (int)MathF.Floor(f);
		public static int RoundToInt(float f) => (int)MathF.Round(f);
		public static float Sign(float f) => f >= 0f ? 1f : -1f;
		public static float Clamp(float v, float min, float max) => v < min ? min : v > max ? max : v;
		public static int Clamp(int v, int min, int max) => v < min ? min : v > max ? max : v;
		public static float Clamp01(float v) => v < 0f ? 0f : v > 1f ? 1f : v;
		public static float Lerp(float a, float b, float t) => a + (b - a) * Clamp01(t);
		public static float MoveTowards(float a, float b, float max) => Abs(b - a) <= max ? b : a + Sign(b - a) * max;
		public static float SmoothStep(float from, float to, float t) { t = Clamp01(t); t = t * t * (3f - 2f * t); return to * t + from * (1f - t); }
		public static bool Approximately(float a, float b) => Abs(b - a) < Max(1e-6f * Max(Abs(a), Abs(b)), Epsilon * 8f);
		public static float Repeat(float t, float length) => Clamp(t - Floor(t / length) * length, 0f, length);
		public static float DeltaAngle(float a, float b) { float d = Repeat(b - a, 360f); return d > 180f ? d - 360f : d; }
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a) { this.r = r; this.g = g; this.b = b; this.a = a; }
		public Color(float r, float g, float b) : this(r, g, b, 1f) { }
		public static readonly Color white = new(1, 1, 1), black = new(0, 0, 0), red = new(1, 0, 0), green = new(0, 1, 0), blue = new(0, 0, 1);
		public static Color Lerp(Color p, Color q, float t) => new(Mathf.Lerp(p.r, q.r, t), Mathf.Lerp(p.g, q.g, t), Mathf.Lerp(p.b, q.b, t), Mathf.Lerp(p.a, q.a, t));
		/// <summary>
		/// The same 1e-9 bound applies to the squared difference of all four channels. Unity's
		/// bound is 1e-5 on the length of that difference.
		/// </summary>
		public static bool operator ==(Color p, Color q) => new Vector3(p.r - q.r, p.g - q.g, p.b - q.b).sqrMagnitude + (p.a - q.a) * (p.a - q.a) < 1e-9f;
		public static bool operator !=(Color p, Color q) => !(p == q);
		public override bool Equals(object o) => o is Color c && (r, g, b, a).Equals((c.r, c.g, c.b, c.a));
		public override int GetHashCode() => (r, g, b, a).GetHashCode();
		public override string ToString() => Invariant($"RGBA({r:F3}, {g:F3}, {b:F3}, {a:F3})");
	}

	public struct Rect {
		public float x, y, width, height;
		public Rect(float x, float y, float width, float height) { this.x = x; this.y = y; this.width = width; this.height = height; }
		/// <summary>
		/// The text is plain numbers, as "(x,y,width,height)". Unity's Rect labels each field and
		/// gives two decimals, and the GUI stub's recorded lines use this form.
		/// </summary>
		public override string ToString() => Invariant($"({x},{y},{width},{height})");
	}

	public struct Ray {
		Vector3 dir;
		public Vector3 origin;
		public Ray(Vector3 origin, Vector3 direction) { this.origin = origin; dir = direction.normalized; }
		public Vector3 direction { get => dir; set => dir = value.normalized; }
		public Vector3 GetPoint(float distance) => origin + dir * distance;
	}

	public struct Resolution { public int width, height, refreshRate; }
}
