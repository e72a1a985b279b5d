// Stands in for the handheld SDK (Sce.PlayStation.Core): vectors and matrices, handed on to System.Numerics.
// Matrix4's fields read as the game reads them: x' = M11*x + M21*y + M31*z + M41, the translation in M41..M43,
// and a * b applies b first.

using System.Numerics;

namespace Sce.PlayStation.Core
{
	public struct Vector3
	{
		public float X, Y, Z;

		public Vector3(float x, float y, float z) { X = x; Y = y; Z = z; }

		internal System.Numerics.Vector3 ToNumerics() { return new System.Numerics.Vector3(X, Y, Z); }
	}

	public struct Matrix4
	{
		public float M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44;

		public Matrix4(float m11, float m12, float m13, float m14, float m21, float m22, float m23, float m24,
			float m31, float m32, float m33, float m34, float m41, float m42, float m43, float m44)
		{
			M11 = m11; M12 = m12; M13 = m13; M14 = m14;
			M21 = m21; M22 = m22; M23 = m23; M24 = m24;
			M31 = m31; M32 = m32; M33 = m33; M34 = m34;
			M41 = m41; M42 = m42; M43 = m43; M44 = m44;
		}

		static Matrix4 From(Matrix4x4 m)
		{
			return new Matrix4(m.M11, m.M12, m.M13, m.M14, m.M21, m.M22, m.M23, m.M24, m.M31, m.M32, m.M33, m.M34, m.M41, m.M42, m.M43, m.M44);
		}

		Matrix4x4 ToNumerics()
		{
			return new Matrix4x4(M11, M12, M13, M14, M21, M22, M23, M24, M31, M32, M33, M34, M41, M42, M43, M44);
		}

		public static Matrix4 Identity { get { return From(Matrix4x4.Identity); } }

		public static Matrix4 Translation(float x, float y, float z) { return From(Matrix4x4.CreateTranslation(x, y, z)); }

		public static Matrix4 Scale(float x, float y, float z) { return From(Matrix4x4.CreateScale(x, y, z)); }

		public static Matrix4 RotationX(float radians) { return From(Matrix4x4.CreateRotationX(radians)); }

		public static Matrix4 RotationY(float radians) { return From(Matrix4x4.CreateRotationY(radians)); }

		public static Matrix4 RotationZ(float radians) { return From(Matrix4x4.CreateRotationZ(radians)); }

		public static Matrix4 Ortho(float left, float right, float bottom, float top, float near, float far)
		{
			return From(Matrix4x4.CreateOrthographicOffCenter(left, right, bottom, top, near, far));
		}

		// The game passes its field of view in degrees (45).
		public static void Perspective(float fovy_degrees, float aspect, float near, float far, out Matrix4 result)
		{
			result = From(Matrix4x4.CreatePerspectiveFieldOfView(fovy_degrees * (float)System.Math.PI / 180f, aspect, near, far));
		}

		public static Matrix4 LookAt(Vector3 eye, Vector3 center, Vector3 up)
		{
			return From(Matrix4x4.CreateLookAt(eye.ToNumerics(), center.ToNumerics(), up.ToNumerics()));
		}

		public static void LookAt(ref Vector3 eye, ref Vector3 center, ref Vector3 up, out Matrix4 result)
		{
			result = LookAt(eye, center, up);
		}

		// Column vectors: a * b applies b, then a; System.Numerics multiplies row vectors, so the order turns round.
		public static Matrix4 operator *(Matrix4 a, Matrix4 b)
		{
			return From(b.ToNumerics() * a.ToNumerics());
		}
	}
}
