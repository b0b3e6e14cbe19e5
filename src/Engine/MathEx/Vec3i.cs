/*
 * Holds an integer 3D vector with addition, subtraction, division by an int and exact equality;
 * ToVec3 converts each component to float.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A three-component integer vector.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec3i
	{
		public int X;
		public int Y;
		public int Z;

		public static readonly Vec3i Zero = new Vec3i( 0, 0, 0 );

		public Vec3i( int x, int y, int z )
		{
			X = x;
			Y = y;
			Z = z;
		}

		public Vec3 ToVec3()
		{
			return new Vec3( X, Y, Z );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec3i && this == (Vec3i)obj;
		}

		public override int GetHashCode()
		{
			// Each component gets a different multiplier before XOR, so (1, 2, 3) and (3, 2, 1)
			// usually hash differently.
			return X ^ ( Y * 397 ) ^ ( Z * 7919 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1} {2}", X, Y, Z );
		}

		public static Vec3i operator +( Vec3i v1, Vec3i v2 )
		{
			return new Vec3i( v1.X + v2.X, v1.Y + v2.Y, v1.Z + v2.Z );
		}

		public static Vec3i operator -( Vec3i v1, Vec3i v2 )
		{
			return new Vec3i( v1.X - v2.X, v1.Y - v2.Y, v1.Z - v2.Z );
		}

		public static Vec3i operator /( Vec3i v, int s )
		{
			// Each component is divided with truncation toward zero: (7, -7, 2) / 2 gives (3, -3,
			// 1).
			return new Vec3i( v.X / s, v.Y / s, v.Z / s );
		}

		public static bool operator ==( Vec3i v1, Vec3i v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y && v1.Z == v2.Z;
		}

		public static bool operator !=( Vec3i v1, Vec3i v2 )
		{
			return !( v1 == v2 );
		}
	}
}
