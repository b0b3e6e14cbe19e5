/*
 * Holds a pair of floats as a minimum and a maximum with exact, field-by-field equality; ToString
 * writes them space-separated in the invariant culture, so the decimal separator is always '.'.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A range of single-precision values, laid out like the native renderer's pair of floats.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Range
	{
		/// <summary>
		/// Nothing here keeps Minimum at or below Maximum; the constructor stores both values as
		/// given.
		/// </summary>
		public float Minimum;
		public float Maximum;

		public static readonly Range Zero = new Range( 0, 0 );

		public Range( float minimum, float maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public override bool Equals( object obj )
		{
			return obj is Range && this == (Range)obj;
		}

		public override int GetHashCode()
		{
			// The 397 factor stops the hash from being symmetric, so (a, b) and (b, a) usually
			// hash differently.
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1}", Minimum, Maximum );
		}

		public static bool operator ==( Range r1, Range r2 )
		{
			return r1.Minimum == r2.Minimum && r1.Maximum == r2.Maximum;
		}

		public static bool operator !=( Range r1, Range r2 )
		{
			return r1.Minimum != r2.Minimum || r1.Maximum != r2.Maximum;
		}
	}
}
