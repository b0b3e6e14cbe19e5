/*
 * Wraps a float angle in degrees. InRadians multiplies by PI/180, so 180 becomes about 3.14159,
 * and equality, hashing and the invariant-culture ToString all use the raw float exactly.
 */
using System;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// An angle in degrees.
	/// </summary>
	public struct Degree
	{
		float value;

		public Degree( float value )
		{
			this.value = value;
		}

		public Radian InRadians()
		{
			return new Radian( value * ( MathFunctions.PI / 180.0f ) );
		}

		public override bool Equals( object obj )
		{
			return obj is Degree && ( (Degree)obj ).value == value;
		}

		public override int GetHashCode()
		{
			return value.GetHashCode();
		}

		public override string ToString()
		{
			return value.ToString( CultureInfo.InvariantCulture );
		}

		/// <summary>
		/// Explicit, so reading the raw number has to be written as a cast.
		/// </summary>
		public static explicit operator float( Degree degree )
		{
			return degree.value;
		}

		public static bool operator ==( Degree d1, Degree d2 )
		{
			return d1.value == d2.value;
		}

		public static bool operator !=( Degree d1, Degree d2 )
		{
			return d1.value != d2.value;
		}
	}
}
