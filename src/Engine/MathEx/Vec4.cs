/*
 * Holds a float 4D vector with addition, scaling by a float and exact equality. The second
 * constructor and ToVec3 convert to and from a Vec3 plus W, and ToString writes four
 * invariant-culture floats.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A four-component single-precision vector; also a column of <see cref="Mat4"/>.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec4
	{
		public float X;
		public float Y;
		public float Z;
		public float W;

		public static readonly Vec4 Zero = new Vec4( 0, 0, 0, 0 );

		public Vec4( float x, float y, float z, float w )
		{
			X = x;
			Y = y;
			Z = z;
			W = w;
		}

		/// <summary>
		/// The Vec3 supplies X, Y and Z unchanged, and W is stored as given.
		/// </summary>
		public Vec4( Vec3 xyz, float w )
		{
			X = xyz.X;
			Y = xyz.Y;
			Z = xyz.Z;
			W = w;
		}

		/// <summary>
		/// W is dropped without dividing by it: (2, 4, 6, 2) gives (2, 4, 6), not (1, 2, 3).
		/// </summary>
		public Vec3 ToVec3()
		{
			return new Vec3( X, Y, Z );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec4 && this == (Vec4)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 ) ^ ( Z.GetHashCode() * 7919 ) ^ ( W.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", X, Y, Z, W );
		}

		public static Vec4 operator +( Vec4 v1, Vec4 v2 )
		{
			return new Vec4( v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z, v1.W + v2.W );
		}

		public static Vec4 operator *( Vec4 v, float s )
		{
			return new Vec4( v.X * s, v.Y * s, v.Z * s, v.W * s );
		}

		public static bool operator ==( Vec4 v1, Vec4 v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z && v1.W == v2.W;
		}

		public static bool operator !=( Vec4 v1, Vec4 v2 )
		{
			return !( v1 == v2 );
		}
	}
}
