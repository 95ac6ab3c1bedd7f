// Stand-in for XNA 4.0's Microsoft.Xna.Framework.Matrix (see README). Row-major, row vectors (v * M),
// translation in the fourth row, as XNA.
using System;

namespace Microsoft.Xna.Framework
{
	[Serializable]
	public struct Matrix : IEquatable<Matrix>
	{
		public float M11, M12, M13, M14;
		public float M21, M22, M23, M24;
		public float M31, M32, M33, M34;
		public float M41, M42, M43, M44;

		public static readonly Matrix Identity = new Matrix(1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f, 0f, 0f, 0f, 0f, 1f);

		public Matrix(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		public static Matrix CreateTranslation(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M41 = x; m.M42 = y; m.M43 = z;
			return m;
		}

		public static Matrix CreateScale(float x, float y, float z)
		{
			Matrix m = Identity;
			m.M11 = x; m.M22 = y; m.M33 = z;
			return m;
		}

		public static Matrix CreateRotationZ(float radians)
		{
			float c = (float)Math.Cos(radians), s = (float)Math.Sin(radians);
			Matrix m = Identity;
			m.M11 = c; m.M12 = s; m.M21 = -s; m.M22 = c;
			return m;
		}

		/// <summary>Orthographic projection mapping left..right to -1..1, bottom..top to -1..1, near..far to 0..-1 depth.</summary>
		public static Matrix CreateOrthographicOffCenter(float left, float right, float bottom, float top, float zNearPlane, float zFarPlane)
		{
			Matrix m = Identity;
			m.M11 = 2f / (right - left);
			m.M22 = 2f / (top - bottom);
			m.M33 = 1f / (zNearPlane - zFarPlane);
			m.M41 = (left + right) / (left - right);
			m.M42 = (top + bottom) / (bottom - top);
			m.M43 = zNearPlane / (zNearPlane - zFarPlane);
			return m;
		}

		public static Matrix Multiply(Matrix a, Matrix b)
		{
			Matrix r;
			r.M11 = a.M11 * b.M11 + a.M12 * b.M21 + a.M13 * b.M31 + a.M14 * b.M41;
			r.M12 = a.M11 * b.M12 + a.M12 * b.M22 + a.M13 * b.M32 + a.M14 * b.M42;
			r.M13 = a.M11 * b.M13 + a.M12 * b.M23 + a.M13 * b.M33 + a.M14 * b.M43;
			r.M14 = a.M11 * b.M14 + a.M12 * b.M24 + a.M13 * b.M34 + a.M14 * b.M44;
			r.M21 = a.M21 * b.M11 + a.M22 * b.M21 + a.M23 * b.M31 + a.M24 * b.M41;
			r.M22 = a.M21 * b.M12 + a.M22 * b.M22 + a.M23 * b.M32 + a.M24 * b.M42;
			r.M23 = a.M21 * b.M13 + a.M22 * b.M23 + a.M23 * b.M33 + a.M24 * b.M43;
			r.M24 = a.M21 * b.M14 + a.M22 * b.M24 + a.M23 * b.M34 + a.M24 * b.M44;
			r.M31 = a.M31 * b.M11 + a.M32 * b.M21 + a.M33 * b.M31 + a.M34 * b.M41;
			r.M32 = a.M31 * b.M12 + a.M32 * b.M22 + a.M33 * b.M32 + a.M34 * b.M42;
			r.M33 = a.M31 * b.M13 + a.M32 * b.M23 + a.M33 * b.M33 + a.M34 * b.M43;
			r.M34 = a.M31 * b.M14 + a.M32 * b.M24 + a.M33 * b.M34 + a.M34 * b.M44;
			r.M41 = a.M41 * b.M11 + a.M42 * b.M21 + a.M43 * b.M31 + a.M44 * b.M41;
			r.M42 = a.M41 * b.M12 + a.M42 * b.M22 + a.M43 * b.M32 + a.M44 * b.M42;
			r.M43 = a.M41 * b.M13 + a.M42 * b.M23 + a.M43 * b.M33 + a.M44 * b.M43;
			r.M44 = a.M41 * b.M14 + a.M42 * b.M24 + a.M43 * b.M34 + a.M44 * b.M44;
			return r;
		}

		public static Matrix operator *(Matrix a, Matrix b) { return Multiply(a, b); }

		public static bool operator ==(Matrix a, Matrix b)
		{
			return a.M11 == b.M11 && a.M12 == b.M12 && a.M13 == b.M13 && a.M14 == b.M14
				&& a.M21 == b.M21 && a.M22 == b.M22 && a.M23 == b.M23 && a.M24 == b.M24
				&& a.M31 == b.M31 && a.M32 == b.M32 && a.M33 == b.M33 && a.M34 == b.M34
				&& a.M41 == b.M41 && a.M42 == b.M42 && a.M43 == b.M43 && a.M44 == b.M44;
		}

		public static bool operator !=(Matrix a, Matrix b) { return !(a == b); }

		public bool Equals(Matrix other) { return this == other; }
		public override bool Equals(object obj) { return obj is Matrix && this == (Matrix)obj; }
		public override int GetHashCode() { return M11.GetHashCode() ^ M22.GetHashCode() ^ M33.GetHashCode() ^ M41.GetHashCode() ^ M42.GetHashCode(); }
	}
}
