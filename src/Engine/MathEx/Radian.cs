/*
 * Wraps a float angle in radians. It converts to degrees by 180/PI, so Pi gives about 180, scales
 * and adds angles, orders them and compares the raw float exactly.
 */
using System;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// An angle in radians.
	/// </summary>
	public struct Radian
	{
		float value;

		public static readonly Radian Pi = new Radian( MathFunctions.PI );

		public Radian( float value )
		{
			this.value = value;
		}

		/// <summary>
		/// Narrows the double to float, so digits beyond single precision are lost; Math.PI becomes
		/// the same value as MathFunctions.PI.
		/// </summary>
		public Radian( double value )
		{
			this.value = (float)value;
		}

		public Degree InDegrees()
		{
			return new Degree( value * ( 180.0f / MathFunctions.PI ) );
		}

		public override bool Equals( object obj )
		{
			return obj is Radian && ( (Radian)obj ).value == value;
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
		/// Implicit, so a plain float such as 1.5f can go wherever a Radian is expected, as in
		/// Mat3.FromRotateByX; going back to float needs the explicit cast.
		/// </summary>
		public static implicit operator Radian( float value )
		{
			return new Radian( value );
		}

		public static explicit operator float( Radian radian )
		{
			return radian.value;
		}

		public static Radian operator +( Radian r1, Radian r2 )
		{
			return new Radian( r1.value + r2.value );
		}

		public static Radian operator *( Radian r, float s )
		{
			return new Radian( r.value * s );
		}

		public static Radian operator /( Radian r, float s )
		{
			return new Radian( r.value / s );
		}

		public static bool operator ==( Radian r1, Radian r2 )
		{
			return r1.value == r2.value;
		}

		public static bool operator !=( Radian r1, Radian r2 )
		{
			return r1.value != r2.value;
		}

		/// <summary>
		/// Compares the raw values with no wrapping, so 2π counts as greater than 0.
		/// </summary>
		public static bool operator <( Radian r1, Radian r2 )
		{
			return r1.value < r2.value;
		}

		public static bool operator >( Radian r1, Radian r2 )
		{
			return r1.value > r2.value;
		}
	}
}
