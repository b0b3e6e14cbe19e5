using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A rotation quaternion (X, Y, Z vector part, W scalar part), the same Hamilton convention as
	/// the native renderer uses (OgreInterop2.QuaternionData copies the four values as they are).
	/// q1 * q2 rotates by q2 first and then by q1; q * v and v * q both rotate v by q.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Quat
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Quat Identity = new Quat( 0, 0, 0, 1 );

		public Quat( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		public Quat( Vec3 xyz, float w )
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y + Z * Z + W * W );
		}

		public void Normalize()
		{
			float length = Length();
			if( length != 0 )
			{
				float inv = 1.0f / length;
				X *= inv;
				Y *= inv;
				Z *= inv;
				W *= inv;
			}
		}

		/// <summary>
		/// Returns the inverse rotation (the conjugate divided by the squared length).
		/// </summary>
		public Quat GetInverse()
		{
			float lengthSqr = X * X + Y * Y + Z * Z + W * W;
			if( lengthSqr == 0 )
				return this;
			float inv = 1.0f / lengthSqr;
			return new Quat( -X * inv, -Y * inv, -Z * inv, W * inv );
		}

		public static float Dot( Quat q1, Quat q2 )
		{
			return q1.X * q2.X + q1.Y * q2.Y + q1.Z * q2.Z + q1.W * q2.W;
		}

		/// <summary>
		/// Builds the rotation of a unit quaternion as a matrix (columns = rotated X, Y, Z axes).
		/// </summary>
		public Mat3 ToMat3()
		{
			float x2 = X + X, y2 = Y + Y, z2 = Z + Z;
			float xx = X * x2, xy = X * y2, xz = X * z2;
			float yy = Y * y2, yz = Y * z2, zz = Z * z2;
			float wx = W * x2, wy = W * y2, wz = W * z2;

			return new Mat3(
				new Vec3( 1.0f - ( yy + zz ), xy + wz, xz - wy ),
				new Vec3( xy - wz, 1.0f - ( xx + zz ), yz + wx ),
				new Vec3( xz + wy, yz - wx, 1.0f - ( xx + yy ) ) );
		}

		/// <summary>
		/// The rotation that turns the X axis to <paramref name="direction"/> keeping Z up: a turn
		/// about Z by the heading, then about the turned Y axis by the pitch.
		/// </summary>
		public static Quat FromDirectionZAxisUp( Vec3 direction )
		{
			Vec3 dir = direction.GetNormalize();
			if( dir == Vec3.Zero )
				return Identity;

			float heading = (float)Math.Atan2( dir.Y, dir.X );
			float pitch = (float)Math.Atan2( dir.Z, Math.Sqrt( dir.X * dir.X + dir.Y * dir.Y ) );

			//rotation about Z by heading, then about Y by -pitch (positive pitch lifts X to +Z)
			Quat yaw = new Quat( 0, 0, (float)Math.Sin( heading * .5f ), (float)Math.Cos( heading * .5f ) );
			Quat tilt = new Quat( 0, (float)Math.Sin( -pitch * .5f ), 0, (float)Math.Cos( -pitch * .5f ) );
			return yaw * tilt;
		}

		/// <summary>
		/// Spherical interpolation from <paramref name="from"/> (t = 0) to <paramref name="to"/> (t = 1)
		/// along the shorter arc.
		/// </summary>
		public static Quat Slerp( Quat from, Quat to, float t )
		{
			float cos = Dot( from, to );
			if( cos < 0 )
			{
				cos = -cos;
				to = new Quat( -to.X, -to.Y, -to.Z, -to.W );
			}

			float k0, k1;
			if( cos < 1.0f - 1e-5f )
			{
				float angle = (float)Math.Acos( cos );
				float invSin = 1.0f / (float)Math.Sin( angle );
				k0 = (float)Math.Sin( ( 1.0f - t ) * angle ) * invSin;
				k1 = (float)Math.Sin( t * angle ) * invSin;
			}
			else
			{
				//nearly the same rotation: linear interpolation is exact enough
				k0 = 1.0f - t;
				k1 = t;
			}

			Quat result = new Quat( from.X * k0 + to.X * k1, from.Y * k0 + to.Y * k1,
				from.Z * k0 + to.Z * k1, from.W * k0 + to.W * k1 );
			result.Normalize();
			return result;
		}

		public bool Equals( Quat q, float epsilon )
		{
			return Math.Abs( X - q.X ) <= epsilon && Math.Abs( Y - q.Y ) <= epsilon &&
				Math.Abs( Z - q.Z ) <= epsilon && Math.Abs( W - q.W ) <= epsilon;
		}

		public override bool Equals( object obj )
		{
			return obj is Quat && this == (Quat)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 ) ^ ( W.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", X, Y, Z, W );
		}

		public static Quat Parse( string text )
		{
			float[] values = MathParse.Floats( text, 4, "Quat" );
			return new Quat( values[ 0 ], values[ 1 ], values[ 2 ], values[ 3 ] );
		}

		public static Quat operator *( Quat q1, Quat q2 )
		{
			return new Quat(
				q1.W * q2.X + q1.X * q2.W + q1.Y * q2.Z - q1.Z * q2.Y,
				q1.W * q2.Y + q1.Y * q2.W + q1.Z * q2.X - q1.X * q2.Z,
				q1.W * q2.Z + q1.Z * q2.W + q1.X * q2.Y - q1.Y * q2.X,
				q1.W * q2.W - q1.X * q2.X - q1.Y * q2.Y - q1.Z * q2.Z );
		}

		public static Vec3 operator *( Quat q, Vec3 v )
		{
			//v + 2 * cross( q.xyz, cross( q.xyz, v ) + q.w * v )
			Vec3 qv = new Vec3( q.X, q.Y, q.Z );
			Vec3 t = Vec3.Cross( qv, v ) + v * q.W;
			return v + Vec3.Cross( qv, t ) * 2.0f;
		}

		public static Vec3 operator *( Vec3 v, Quat q )
		{
			return q * v;
		}

		public static bool operator ==( Quat q1, Quat q2 )
		{
			return q1.X == q2.X && q1.Y == q2.Y && q1.Z == q2.Z && q1.W == q2.W;
		}

		public static bool operator !=( Quat q1, Quat q2 )
		{
			return !( q1 == q2 );
		}
	}
}
