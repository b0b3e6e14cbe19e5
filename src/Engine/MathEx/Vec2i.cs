/*
 * Holds an integer 2D vector with addition, division by an int and exact equality; ToVec2 converts
 * each component to float.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A two-component integer vector.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec2i
	{
		public int X;
		public int Y;

		public static readonly Vec2i Zero = new Vec2i( 0, 0 );

		public Vec2i( int x, int y )
		{
			X = x;
			Y = y;
		}

		public Vec2 ToVec2()
		{
			// Integers beyond 2^24 in magnitude lose precision when converted to float.
			return new Vec2( X, Y );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec2i && this == (Vec2i)obj;
		}

		public override int GetHashCode()
		{
			return X ^ ( Y * 397 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1}", X, Y );
		}

		public static Vec2i operator +( Vec2i v1, Vec2i v2 )
		{
			return new Vec2i( v1.X + v2.X, v1.Y + v2.Y );
		}

		public static Vec2i operator /( Vec2i v, int s )
		{
			// Integer division truncates toward zero: (-3, 5) / 2 gives (-1, 2), and a divisor of
			// zero throws DivideByZeroException.
			return new Vec2i( v.X / s, v.Y / s );
		}

		public static bool operator ==( Vec2i v1, Vec2i v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y;
		}

		public static bool operator !=( Vec2i v1, Vec2i v2 )
		{
			return v1.X != v2.X || v1.Y != v2.Y;
		}
	}
}
