/*
 * Holds a pair of colors, Minimum and Maximum, compared end by end. Equals, == and != all reduce
 * to ColorValue equality of both fields, and ToString joins the two colors with "; ".
 */
using System;

namespace Engine.MathEx
{
	/// <summary>
	/// A range between two colors.
	/// </summary>
	public struct ColorValueRange
	{
		public ColorValue Minimum;
		public ColorValue Maximum;

		public static readonly ColorValueRange Zero = new ColorValueRange( new ColorValue( 0, 0, 0, 0 ), new ColorValue( 0, 0, 0, 0 ) );

		public ColorValueRange( ColorValue minimum, ColorValue maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public override bool Equals( object obj )
		{
			return obj is ColorValueRange && this == (ColorValueRange)obj;
		}

		public override int GetHashCode()
		{
			// Scaling the Maximum hash by 397 keeps swapped ranges from colliding in most cases; a
			// plain XOR of the two hashes always would.
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( "{0}; {1}", Minimum, Maximum );
		}

		public static bool operator ==( ColorValueRange r1, ColorValueRange r2 )
		{
			return r1.Minimum == r2.Minimum && r1.Maximum == r2.Maximum;
		}

		public static bool operator !=( ColorValueRange r1, ColorValueRange r2 )
		{
			return !( r1 == r2 );
		}
	}
}
