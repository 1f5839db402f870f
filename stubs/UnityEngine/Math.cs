// Stand-in for UnityEngine: math value types (vectors, quaternion, colours, bounds, ray, plane), Mathf and Random; nothing is drawn.
using System;

namespace UnityEngine {

	public struct Vector2 {
		public float x, y;
		public Vector2(float x, float y){ this.x = x; this.y = y; }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y); } }
		public float sqrMagnitude { get { return x * x + y * y; } }
		public static Vector2 Lerp(Vector2 a, Vector2 b, float t){ t = Mathf.Clamp01(t); return a + (b - a) * t; }

		public static Vector2 operator +(Vector2 a, Vector2 b){ return new Vector2(a.x + b.x, a.y + b.y); }
		public static Vector2 operator -(Vector2 a, Vector2 b){ return new Vector2(a.x - b.x, a.y - b.y); }
		public static Vector2 operator *(Vector2 a, float d){ return new Vector2(a.x * d, a.y * d); }
		/// <summary>
		/// Equal when the squared distance is under 1e-9, ten times looser than Unity, which uses
		/// 1e-10 (1e-5 squared).
		/// </summary>
		public static bool operator ==(Vector2 a, Vector2 b){ return (a - b).sqrMagnitude < 1e-9f; }
		public static bool operator !=(Vector2 a, Vector2 b){ return !(a == b); }
		public static implicit operator Vector3(Vector2 v){ return new Vector3(v.x, v.y, 0); }
		public static implicit operator Vector2(Vector3 v){ return new Vector2(v.x, v.y); }
		public override bool Equals(object o){ return o is Vector2 && x.Equals(((Vector2)o).x) && y.Equals(((Vector2)o).y); }
		public override int GetHashCode(){ return x.GetHashCode() ^ (y.GetHashCode() << 2); }
		public override string ToString(){ return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1})", x, y); }
	}

	public struct Vector3 {
		public float x, y, z;
		public Vector3(float x, float y, float z){ this.x = x; this.y = y; this.z = z; }

		public static Vector3 zero { get { return new Vector3(0, 0, 0); } }
		public static Vector3 one { get { return new Vector3(1, 1, 1); } }
		public static Vector3 right { get { return new Vector3(1, 0, 0); } }
		public static Vector3 up { get { return new Vector3(0, 1, 0); } }
		public static Vector3 forward { get { return new Vector3(0, 0, 1); } }

		public float magnitude { get { return (float)Math.Sqrt(x * x + y * y + z * z); } }
		public float sqrMagnitude { get { return x * x + y * y + z * z; } }
		public Vector3 normalized { get { float m = magnitude; return m > 1e-5f ? this / m : zero; } }

		public static float Distance(Vector3 a, Vector3 b){ return (a - b).magnitude; }
		public static Vector3 Lerp(Vector3 a, Vector3 b, float t){ t = Mathf.Clamp01(t); return a + (b - a) * t; }
		public static Vector3 MoveTowards(Vector3 current, Vector3 target, float maxDistanceDelta){
			Vector3 d = target - current;
			float m = d.magnitude;
			return m <= maxDistanceDelta || m == 0f ? target : current + d / m * maxDistanceDelta;
		}
		public static Vector3 Scale(Vector3 a, Vector3 b){ return new Vector3(a.x * b.x, a.y * b.y, a.z * b.z); }
		public static float Dot(Vector3 a, Vector3 b){ return a.x * b.x + a.y * b.y + a.z * b.z; }
		public static Vector3 Cross(Vector3 a, Vector3 b){ return new Vector3(a.y * b.z - a.z * b.y, a.z * b.x - a.x * b.z, a.x * b.y - a.y * b.x); }
		public static Vector3 Min(Vector3 a, Vector3 b){ return new Vector3(Math.Min(a.x, b.x), Math.Min(a.y, b.y), Math.Min(a.z, b.z)); }
		public static Vector3 Max(Vector3 a, Vector3 b){ return new Vector3(Math.Max(a.x, b.x), Math.Max(a.y, b.y), Math.Max(a.z, b.z)); }

		public static Vector3 operator +(Vector3 a, Vector3 b){ return new Vector3(a.x + b.x, a.y + b.y, a.z + b.z); }
		public static Vector3 operator -(Vector3 a, Vector3 b){ return new Vector3(a.x - b.x, a.y - b.y, a.z - b.z); }
		public static Vector3 operator *(Vector3 a, float d){ return new Vector3(a.x * d, a.y * d, a.z * d); }
		public static Vector3 operator /(Vector3 a, float d){ return new Vector3(a.x / d, a.y / d, a.z / d); }
		/// <summary>
		/// As with Vector2, the stub's squared-distance tolerance of 1e-9 is ten times looser than
		/// Unity's 1e-10.
		/// </summary>
		public static bool operator ==(Vector3 a, Vector3 b){ return (a - b).sqrMagnitude < 1e-9f; }
		public static bool operator !=(Vector3 a, Vector3 b){ return !(a == b); }
		public override bool Equals(object o){ return o is Vector3 && x.Equals(((Vector3)o).x) && y.Equals(((Vector3)o).y) && z.Equals(((Vector3)o).z); }
		public override int GetHashCode(){ return x.GetHashCode() ^ (y.GetHashCode() << 2) ^ (z.GetHashCode() >> 2); }
		public override string ToString(){ return string.Format(System.Globalization.CultureInfo.InvariantCulture, "({0:F1}, {1:F1}, {2:F1})", x, y, z); }
	}

	public struct Quaternion {
		public float x, y, z, w;
		public Quaternion(float x, float y, float z, float w){ this.x = x; this.y = y; this.z = z; this.w = w; }

		public static Quaternion identity { get { return new Quaternion(0, 0, 0, 1); } }

		static Quaternion Axis(float deg, float ax, float ay, float az){
			double h = deg * Math.PI / 360.0;
			float s = (float)Math.Sin(h);
			return new Quaternion(ax * s, ay * s, az * s, (float)Math.Cos(h));
		}
		// Unity's order: z first, then x, then y.
		public static Quaternion Euler(float x, float y, float z){ return Axis(y, 0, 1, 0) * Axis(x, 1, 0, 0) * Axis(z, 0, 0, 1); }
		public static Quaternion Euler(Vector3 e){ return Euler(e.x, e.y, e.z); }
		public static Quaternion Inverse(Quaternion q){ return new Quaternion(-q.x, -q.y, -q.z, q.w); }

		public Vector3 eulerAngles {
			get {
				double m12 = 2 * (y * z - w * x), m02 = 2 * (x * z + w * y), m22 = 1 - 2 * (x * x + y * y);
				double m10 = 2 * (x * y + w * z), m11 = 1 - 2 * (x * x + z * z);
				double ex = Math.Asin(Math.Max(-1, Math.Min(1, -m12))), ey = Math.Atan2(m02, m22), ez = Math.Atan2(m10, m11);
				return new Vector3(Wrap(ex), Wrap(ey), Wrap(ez));
			}
		}
		static float Wrap(double rad){
			float d = (float)(rad * 180.0 / Math.PI);
			if(d <= 0f) d += 360f;
			return d >= 360f ? d - 360f : d;
		}

		public static Quaternion operator *(Quaternion a, Quaternion b){
			return new Quaternion(
				a.w * b.x + a.x * b.w + a.y * b.z - a.z * b.y,
				a.w * b.y + a.y * b.w + a.z * b.x - a.x * b.z,
				a.w * b.z + a.z * b.w + a.x * b.y - a.y * b.x,
				a.w * b.w - a.x * b.x - a.y * b.y - a.z * b.z);
		}
		public static Vector3 operator *(Quaternion q, Vector3 v){
			Vector3 u = new Vector3(q.x, q.y, q.z);
			Vector3 t = Vector3.Cross(u, v) * 2f;
			return v + t * q.w + Vector3.Cross(u, t);
		}
	}

	public struct Color {
		public float r, g, b, a;
		public Color(float r, float g, float b, float a){ this.r = r; this.g = g; this.b = b; this.a = a; }

		public static Color black { get { return new Color(0, 0, 0, 1); } }

		public static Color operator *(Color x, Color y){ return new Color(x.r * y.r, x.g * y.g, x.b * y.b, x.a * y.a); }
	}

	public struct Color32 {
		public byte r, g, b, a;
		public Color32(byte r, byte g, byte b, byte a){ this.r = r; this.g = g; this.b = b; this.a = a; }
	}

	public struct Bounds {
		public Vector3 center, extents;
		public Bounds(Vector3 center, Vector3 size){ this.center = center; extents = size * 0.5f; }
		public Vector3 size { get { return extents * 2f; } }
		public Vector3 min { get { return center - extents; } }
		public Vector3 max { get { return center + extents; } }
		public void Encapsulate(Vector3 p){
			Vector3 lo = Vector3.Min(min, p), hi = Vector3.Max(max, p);
			center = (lo + hi) * 0.5f;
			extents = (hi - lo) * 0.5f;
		}
	}

	public struct Ray {
		public Vector3 origin;
		Vector3 dir;
		public Ray(Vector3 origin, Vector3 direction){ this.origin = origin; dir = direction.normalized; }
		public Vector3 direction { get { return dir; } set { dir = value.normalized; } }
		public Vector3 GetPoint(float distance){ return origin + dir * distance; }
	}

	public struct RaycastHit {
		public Collider collider { get; internal set; }
		public Vector3 point { get; internal set; }
		public float distance { get; internal set; }
	}

	public struct Plane {
		public Vector3 normal;
		public float distance;
		public Plane(Vector3 inNormal, Vector3 inPoint){ normal = inNormal.normalized; distance = -Vector3.Dot(normal, inPoint); }
		public bool Raycast(Ray ray, out float enter){
			float vdot = Vector3.Dot(ray.direction, normal);
			float ndot = -Vector3.Dot(ray.origin, normal) - distance;
			if(Mathf.Approximately(vdot, 0f)){ enter = 0f; return false; }
			enter = ndot / vdot;
			return enter > 0f;
		}
	}

	public static class Mathf {
		public const float Deg2Rad = (float)Math.PI / 180f;
		public static float Abs(float f){ return Math.Abs(f); }
		public static int Min(int a, int b){ return a < b ? a : b; }
		public static int Max(int a, int b){ return a > b ? a : b; }
		public static float Clamp(float v, float lo, float hi){ return v < lo ? lo : v > hi ? hi : v; }
		public static float Clamp01(float v){ return Clamp(v, 0f, 1f); }
		public static float SmoothStep(float from, float to, float t){
			t = Clamp01(t);
			t = -2f * t * t * t + 3f * t * t;
			return to * t + from * (1f - t);
		}
		public static float Sin(float f){ return (float)Math.Sin(f); }
		public static float Cos(float f){ return (float)Math.Cos(f); }
		public static bool Approximately(float a, float b){ return Math.Abs(b - a) < Math.Max(1e-6f * Math.Max(Math.Abs(a), Math.Abs(b)), float.Epsilon * 8); }
	}

	public static class Random {
		static System.Random rng = new System.Random();
		public static int Range(int min, int max){ return max <= min ? min : rng.Next(min, max); }
	}
}
