/*
 * Holds a float 3D vector with lengths, normalization, dot and cross products, tolerance
 * comparison and component-wise arithmetic. The instance Normalize changes the vector in place,
 * while the static Normalize and GetNormalize work on a copy and leave the source alone. Exact
 * equality compares floats with ==, and Equals(Vec3, float) allows a per-component tolerance.
 * ToString and Parse use three space-separated floats.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A three-component single-precision vector. The world is Z-up; X is the forward axis of
	/// rotations built by <see cref="Quat.FromDirectionZAxisUp"/>.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec3
	{
		public float X;
		public float Y;
		public float Z;

		public static readonly Vec3 Zero = new Vec3( 0, 0, 0 );
		public static readonly Vec3 One = new Vec3( 1, 1, 1 );
		public static readonly Vec3 XAxis = new Vec3( 1, 0, 0 );
		public static readonly Vec3 YAxis = new Vec3( 0, 1, 0 );
		public static readonly Vec3 ZAxis = new Vec3( 0, 0, 1 );

		public Vec3( float x, float y, float z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public float Length()
		{
			return (float)Math.Sqrt( X * X + Y * Y + Z * Z );
		}

		public float LengthFast()
		{
			return (float)Math.Sqrt( X * X + Y * Y + Z * Z );
		}

		public float LengthSqr()
		{
			// Skips the square root, so it suits length comparisons; (1, 2, 2) gives 9.
			return X * X + Y * Y + Z * Z;
		}

		/// <summary>
		/// Makes the vector unit length and returns the length it had. A zero vector stays zero.
		/// </summary>
		public float Normalize()
		{
			float length = Length();
			// The zero-length guard keeps a zero vector from becoming NaN. For (3, 0, 4) the
			// length is 5, the vector becomes (0.6, 0, 0.8) and 5 is returned.
			if( length != 0 )
			{
				float inv = 1.0f / length;
				X *= inv;
				Y *= inv;
				Z *= inv;
			}
			return length;
		}

		public static Vec3 Normalize( Vec3 v )
		{
			// v is a by-value copy, so the caller's vector is not changed.
			v.Normalize();
			return v;
		}

		public Vec3 GetNormalize()
		{
			Vec3 v = this;
			v.Normalize();
			return v;
		}

		public static float Dot( Vec3 v1, Vec3 v2 )
		{
			return v1.X * v2.X + v1.Y * v2.Y + v1.Z * v2.Z;
		}

		public static Vec3 Cross( Vec3 v1, Vec3 v2 )
		{
			// Right-handed: Cross(XAxis, YAxis) gives (0, 0, 1), which is ZAxis, and swapping the
			// arguments negates the result.
			return new Vec3(
				v1.Y * v2.Z - v1.Z * v2.Y,
				v1.Z * v2.X - v1.X * v2.Z,
				v1.X * v2.Y - v1.Y * v2.X );
		}

		public Vec2 ToVec2()
		{
			return new Vec2( X, Y );
		}

		public bool Equals( Vec3 v, float epsilon )
		{
			// Each component may differ by up to epsilon inclusive; with epsilon 0.01, (1, 2, 3)
			// and (1.005, 2, 3) compare equal.
			return Math.Abs( X - v.X ) <= epsilon && Math.Abs( Y - v.Y ) <= epsilon && Math.Abs( Z - v.Z ) <= epsilon;
		}

		public override bool Equals( object obj )
		{
			return obj is Vec3 && this == (Vec3)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2}", X, Y, Z );
		}

		public static Vec3 Parse( string text )
		{
			float[] values = MathParse.Floats( text, 3, "Vec3" );
			return new Vec3( values[ 0 ], values[ 1 ], values[ 2 ] );
		}

		public static Vec3 operator +( Vec3 v1, Vec3 v2 )
		{
			return new Vec3( v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z );
		}

		public static Vec3 operator -( Vec3 v1, Vec3 v2 )
		{
			return new Vec3( v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z );
		}

		public static Vec3 operator -( Vec3 v )
		{
			return new Vec3( -v.X, -v.Y, -v.Z );
		}

		/// <summary>
		/// This is a component-wise product, not a dot product: (1, 2, 3) * (2, 2, 2) gives (2, 4,
		/// 6).
		/// </summary>
		public static Vec3 operator *( Vec3 v1, Vec3 v2 )
		{
			return new Vec3( v1.X * v2.X, v1.Y * v2.Y, v1.Z * v2.Z );
		}

		public static Vec3 operator *( Vec3 v, float s )
		{
			return new Vec3( v.X * s, v.Y * s, v.Z * s );
		}

		public static Vec3 operator *( float s, Vec3 v )
		{
			return new Vec3( v.X * s, v.Y * s, v.Z * s );
		}

		public static Vec3 operator /( Vec3 v1, Vec3 v2 )
		{
			return new Vec3( v1.X / v2.X, v1.Y / v2.Y, v1.Z / v2.Z );
		}

		public static Vec3 operator /( float s, Vec3 v )
		{
			return new Vec3( s / v.X, s / v.Y, s / v.Z );
		}

		public static bool operator ==( Vec3 v1, Vec3 v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z;
		}

		public static bool operator !=( Vec3 v1, Vec3 v2 )
		{
			return v1.X != v2.X || v1.Y != v2.Y || v1.Z != v2.Z;
		}
	}
}
