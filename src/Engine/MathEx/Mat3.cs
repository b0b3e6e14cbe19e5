/*
 * Stores a 3x3 transform as three column vectors and builds rotations about X and Y, scales,
 * products, a Mat4 and a quaternion from them. Multiply computes each result column as m1 times
 * the matching column of m2, so (m1 * m2) * v equals m1 * (m2 * v). ToQuat expects orthonormal
 * columns, and equality compares floats exactly.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A 3x3 single-precision matrix stored by columns: Item0, Item1 and Item2 are the images of
	/// the X, Y and Z axes, so a rotation's columns are its turned axes and matrix * vector
	/// transforms a column vector.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Mat3
	{
		public Vec3 Item0;
		public Vec3 Item1;
		public Vec3 Item2;

		public static readonly Mat3 Identity = new Mat3( Vec3.XAxis, Vec3.YAxis, Vec3.ZAxis );

		public Mat3( Vec3 item0, Vec3 item1, Vec3 item2 )
		{
			Item0 = item0;
			Item1 = item1;
			Item2 = item2;
		}

		public static Mat3 FromRotateByX( Radian angle )
		{
			Mat3 result;
			FromRotateByX( angle, out result );
			return result;
		}

		public static void FromRotateByX( Radian angle, out Mat3 result )
		{
			float s = (float)Math.Sin( (float)angle );
			float c = (float)Math.Cos( (float)angle );
			// With c = 0 and s = 1 (90 degrees), the Y axis maps to +Z and the Z axis to -Y; X is
			// unchanged.
			result = new Mat3( new Vec3( 1, 0, 0 ), new Vec3( 0, c, s ), new Vec3( 0, -s, c ) );
		}

		public static Mat3 FromRotateByY( Radian angle )
		{
			float s = (float)Math.Sin( (float)angle );
			float c = (float)Math.Cos( (float)angle );
			// At 90 degrees the X column becomes (0, 0, -1) and the Z column (1, 0, 0): X turns
			// toward -Z and Z toward +X.
			return new Mat3( new Vec3( c, 0, -s ), new Vec3( 0, 1, 0 ), new Vec3( s, 0, c ) );
		}

		public static Mat3 FromScale( Vec3 scale )
		{
			return new Mat3( new Vec3( scale.X, 0, 0 ), new Vec3( 0, scale.Y, 0 ), new Vec3( 0, 0, scale.Z ) );
		}

		public static void Multiply( ref Mat3 m1, ref Mat3 m2, out Mat3 result )
		{
			result = new Mat3( m1 * m2.Item0, m1 * m2.Item1, m1 * m2.Item2 );
		}

		public Mat4 ToMat4()
		{
			// Zero translation, so the Mat4 transforms points exactly as this matrix does.
			return new Mat4( this, Vec3.Zero );
		}

		/// <summary>
		/// The quaternion of a rotation matrix (orthonormal columns).
		/// </summary>
		public Quat ToQuat()
		{
			float m00 = Item0.X, m10 = Item0.Y, m20 = Item0.Z;
			float m01 = Item1.X, m11 = Item1.Y, m21 = Item1.Z;
			float m02 = Item2.X, m12 = Item2.Y, m22 = Item2.Z;

			// The branch is chosen so that the divisor s is large: the trace when it is positive,
			// otherwise the largest diagonal entry. For Identity the trace is 3, s = sqrt(4) * 2 =
			// 4 and W = .25 * 4 = 1, giving (0, 0, 0, 1).
			float trace = m00 + m11 + m22;
			Quat q;
			if( trace > 0 )
			{
				float s = (float)Math.Sqrt( trace + 1.0f ) * 2;
				q = new Quat( ( m21 - m12 ) / s, ( m02 - m20 ) / s, ( m10 - m01 ) / s, .25f * s );
			}
			else if( m00 > m11 && m00 > m22 )
			{
				float s = (float)Math.Sqrt( 1.0f + m00 - m11 - m22 ) * 2;
				q = new Quat( .25f * s, ( m01 + m10 ) / s, ( m02 + m20 ) / s, ( m21 - m12 ) / s );
			}
			else if( m11 > m22 )
			{
				float s = (float)Math.Sqrt( 1.0f + m11 - m00 - m22 ) * 2;
				q = new Quat( ( m01 + m10 ) / s, .25f * s, ( m12 + m21 ) / s, ( m02 - m20 ) / s );
			}
			else
			{
				float s = (float)Math.Sqrt( 1.0f + m22 - m00 - m11 ) * 2;
				q = new Quat( ( m02 + m20 ) / s, ( m12 + m21 ) / s, .25f * s, ( m10 - m01 ) / s );
			}
			// Rescales to unit length, which absorbs small departures of the columns from
			// orthonormal.
			q.Normalize();
			return q;
		}

		public static Mat3 operator *( Mat3 m1, Mat3 m2 )
		{
			Mat3 result;
			Multiply( ref m1, ref m2, out result );
			return result;
		}

		public static Vec3 operator *( Mat3 m, Vec3 v )
		{
			return new Vec3(
				m.Item0.X * v.X + m.Item1.X * v.Y + m.Item2.X * v.Z,
				m.Item0.Y * v.X + m.Item1.Y * v.Y + m.Item2.Y * v.Z,
				m.Item0.Z * v.X + m.Item1.Z * v.Y + m.Item2.Z * v.Z );
		}

		public static bool operator ==( Mat3 m1, Mat3 m2 )
		{
			return m1.Item0 == m2.Item0 && m1.Item1 == m2.Item1 && m1.Item2 == m2.Item2;
		}

		public static bool operator !=( Mat3 m1, Mat3 m2 )
		{
			return !( m1 == m2 );
		}

		public override bool Equals( object obj )
		{
			return obj is Mat3 && this == (Mat3)obj;
		}

		public override int GetHashCode()
		{
			return Item0.GetHashCode() ^ ( Item1.GetHashCode() * 397 ) ^ ( Item2.GetHashCode() * 7919 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1} {2}", Item0, Item1, Item2 );
		}
	}
}
