/*
 * Holds a float 2D vector with component-wise arithmetic, where * and / between two vectors act
 * per component rather than as dot or cross products. ToString writes "X Y" in the invariant
 * culture, and Parse reads two floats through MathParse.Floats.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A two-component single-precision vector.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Vec2
	{
		public float X;
		public float Y;

		public static readonly Vec2 Zero = new Vec2( 0, 0 );

		public Vec2( float x, float y )
		{
			X = x;
			Y = y;
		}

		public float LengthFast()
		{
			// The sum of squares is computed in float and only the square root in double; for (3,
			// 4) the result is 5.
			return (float)Math.Sqrt( X * X + Y * Y );
		}

		public override bool Equals( object obj )
		{
			return obj is Vec2 && this == (Vec2)obj;
		}

		public override int GetHashCode()
		{
			return X.GetHashCode() ^ ( Y.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", X, Y );
		}

		public static Vec2 Parse( string text )
		{
			float[] values = MathParse.Floats( text, 2, "Vec2" );
			return new Vec2( values[ 0 ], values[ 1 ] );
		}

		public static Vec2 operator +( Vec2 v1, Vec2 v2 )
		{
			return new Vec2( v1.X + v2.X, v1.Y + v2.Y );
		}

		public static Vec2 operator -( Vec2 v1, Vec2 v2 )
		{
			return new Vec2( v1.X - v2.X, v1.Y - v2.Y );
		}

		public static Vec2 operator *( Vec2 v1, Vec2 v2 )
		{
			return new Vec2( v1.X * v2.X, v1.Y * v2.Y );
		}

		public static Vec2 operator *( Vec2 v, float s )
		{
			return new Vec2( v.X * s, v.Y * s );
		}

		public static Vec2 operator /( Vec2 v1, Vec2 v2 )
		{
			return new Vec2( v1.X / v2.X, v1.Y / v2.Y );
		}

		/// <summary>
		/// Divides the scalar by each component: 1 / (2, 4) gives (0.5, 0.25), and a zero component
		/// gives an infinity, following float rules.
		/// </summary>
		public static Vec2 operator /( float s, Vec2 v )
		{
			return new Vec2( s / v.X, s / v.Y );
		}

		public static bool operator ==( Vec2 v1, Vec2 v2 )
		{
			return v1.X == v2.X && v1.Y == v2.Y;
		}

		public static bool operator !=( Vec2 v1, Vec2 v2 )
		{
			return v1.X != v2.X || v1.Y != v2.Y;
		}
	}
}
