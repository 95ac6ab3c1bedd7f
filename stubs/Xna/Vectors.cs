// Stand-in for XNA 4.0's Microsoft.Xna.Framework math types: Vector2, Vector3, Point, Rectangle,
// MathHelper (see README). Row-vector convention, as XNA: a point is transformed by v * M.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Vector2 : IEquatable<Vector2>
	{
		public float X;
		public float Y;

		public static readonly Vector2 Zero = new Vector2(0f, 0f);
		public static readonly Vector2 One = new Vector2(1f, 1f);

		public Vector2(float x, float y) { X = x; Y = y; }
		public Vector2(float value) { X = value; Y = value; }

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y); }

		public void Normalize()
		{
			float inv = 1f / Length();
			X *= inv; Y *= inv;
		}

		public static Vector2 Lerp(Vector2 a, Vector2 b, float amount) { return new Vector2(MathHelper.Lerp(a.X, b.X, amount), MathHelper.Lerp(a.Y, b.Y, amount)); }

		public static Vector2 operator +(Vector2 a, Vector2 b) { return new Vector2(a.X + b.X, a.Y + b.Y); }
		public static Vector2 operator -(Vector2 a, Vector2 b) { return new Vector2(a.X - b.X, a.Y - b.Y); }
		public static Vector2 operator *(Vector2 a, Vector2 b) { return new Vector2(a.X * b.X, a.Y * b.Y); }
		public static Vector2 operator *(Vector2 v, float s) { return new Vector2(v.X * s, v.Y * s); }
		public static Vector2 operator *(float s, Vector2 v) { return new Vector2(v.X * s, v.Y * s); }
		public static Vector2 operator /(Vector2 a, Vector2 b) { return new Vector2(a.X / b.X, a.Y / b.Y); }
		public static Vector2 operator /(Vector2 v, float s) { return new Vector2(v.X / s, v.Y / s); }
		public static bool operator ==(Vector2 a, Vector2 b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Vector2 a, Vector2 b) { return !(a == b); }

		public bool Equals(Vector2 other) { return this == other; }
		public override bool Equals(object obj) { return obj is Vector2 && this == (Vector2)obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7); }
		public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
	}

	[Serializable]
	public struct Vector3 : IEquatable<Vector3>
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vector3 One = new Vector3(1f);
		public static readonly Vector3 Backward = new Vector3(0f, 0f, 1f);

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }
		public Vector3(float value) { X = value; Y = value; Z = value; }
		public Vector3(Vector2 v, float z) { X = v.X; Y = v.Y; Z = z; }

		public float Length() { return (float)Math.Sqrt(X * X + Y * Y + Z * Z); }

		public void Normalize()
		{
			float inv = 1f / Length();
			X *= inv; Y *= inv; Z *= inv;
		}

		public static Vector3 Normalize(Vector3 v) { v.Normalize(); return v; }
		public static Vector3 Cross(Vector3 a, Vector3 b) { return new Vector3(a.Y * b.Z - a.Z * b.Y, a.Z * b.X - a.X * b.Z, a.X * b.Y - a.Y * b.X); }

		public static Vector3 operator +(Vector3 a, Vector3 b) { return new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z); }
		public static Vector3 operator -(Vector3 a, Vector3 b) { return new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z); }
		public static bool operator ==(Vector3 a, Vector3 b) { return a.X == b.X && a.Y == b.Y && a.Z == b.Z; }
		public static bool operator !=(Vector3 a, Vector3 b) { return !(a == b); }

		public bool Equals(Vector3 other) { return this == other; }
		public override bool Equals(object obj) { return obj is Vector3 && this == (Vector3)obj; }
		public override int GetHashCode() { return X.GetHashCode() ^ (Y.GetHashCode() << 7) ^ (Z.GetHashCode() << 14); }
		public override string ToString() { return "{X:" + X + " Y:" + Y + " Z:" + Z + "}"; }
	}

	[Serializable]
	public struct Point : IEquatable<Point>
	{
		public int X;
		public int Y;

		public static readonly Point Zero = new Point(0, 0);

		public Point(int x, int y) { X = x; Y = y; }

		public static bool operator ==(Point a, Point b) { return a.X == b.X && a.Y == b.Y; }
		public static bool operator !=(Point a, Point b) { return !(a == b); }

		public bool Equals(Point other) { return this == other; }
		public override bool Equals(object obj) { return obj is Point && this == (Point)obj; }
		public override int GetHashCode() { return X ^ (Y << 16); }
		public override string ToString() { return "{X:" + X + " Y:" + Y + "}"; }
	}

	[Serializable]
	public struct Rectangle : IEquatable<Rectangle>
	{
		public int X;
		public int Y;
		public int Width;
		public int Height;

		public Rectangle(int x, int y, int width, int height) { X = x; Y = y; Width = width; Height = height; }

		public int Left { get { return X; } }
		public int Right { get { return X + Width; } }
		public int Top { get { return Y; } }
		public int Bottom { get { return Y + Height; } }

		public static bool operator ==(Rectangle a, Rectangle b) { return a.X == b.X && a.Y == b.Y && a.Width == b.Width && a.Height == b.Height; }
		public static bool operator !=(Rectangle a, Rectangle b) { return !(a == b); }

		public bool Equals(Rectangle other) { return this == other; }
		public override bool Equals(object obj) { return obj is Rectangle && this == (Rectangle)obj; }
		public override int GetHashCode() { return X ^ (Y << 8) ^ (Width << 16) ^ (Height << 24); }
		public override string ToString() { return "{X:" + X + " Y:" + Y + " Width:" + Width + " Height:" + Height + "}"; }
	}

	public static class MathHelper
	{
		public const float Pi = (float)Math.PI;
		public const float TwoPi = (float)(Math.PI * 2.0);
		public const float PiOver2 = (float)(Math.PI / 2.0);

		public static float Clamp(float value, float min, float max) { return value < min ? min : (value > max ? max : value); }
		public static float Lerp(float a, float b, float amount) { return a + (b - a) * amount; }
		public static float ToRadians(float degrees) { return degrees * (Pi / 180f); }

		/// <summary>Cubic Hermite interpolation between two values with their tangents, amount 0..1.</summary>
		public static float Hermite(float value1, float tangent1, float value2, float tangent2, float amount)
		{
			float t = amount, t2 = t * t, t3 = t2 * t;
			return (2f * t3 - 3f * t2 + 1f) * value1 + (t3 - 2f * t2 + t) * tangent1
				+ (-2f * t3 + 3f * t2) * value2 + (t3 - t2) * tangent2;
		}

		public static float SmoothStep(float a, float b, float amount)
		{
			return Hermite(a, 0f, b, 0f, Clamp(amount, 0f, 1f));
		}

		/// <summary>Brings an angle into the range -pi..pi.</summary>
		public static float WrapAngle(float angle)
		{
			angle = (float)Math.IEEERemainder(angle, Math.PI * 2.0);
			if (angle <= -Pi)
				angle += TwoPi;
			else if (angle > Pi)
				angle -= TwoPi;
			return angle;
		}
	}
}
