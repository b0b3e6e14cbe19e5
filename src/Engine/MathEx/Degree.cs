using System;
using System.Globalization;

namespace Engine.MathEx
{
	/// <summary>
	/// An angle in degrees.
	/// </summary>
	public struct Degree : IComparable<Degree>
	{
		float value;

		public static readonly Degree Zero = new Degree( 0.0f );

		public Degree( float value )
		{
			this.value = value;
		}

		public Degree( double value )
		{
			this.value = (float)value;
		}

		public Degree( Radian radian )
		{
			value = (float)radian * ( 180.0f / MathFunctions.PI );
		}

		public Radian InRadians()
		{
			return new Radian( value * ( MathFunctions.PI / 180.0f ) );
		}

		public int CompareTo( Degree other )
		{
			return value.CompareTo( other.value );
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

		public static Degree Parse( string text )
		{
			return new Degree( float.Parse( text, NumberStyles.Float, CultureInfo.InvariantCulture ) );
		}

		public static implicit operator Degree( float value )
		{
			return new Degree( value );
		}

		public static explicit operator float( Degree degree )
		{
			return degree.value;
		}

		public static Degree operator +( Degree d1, Degree d2 )
		{
			return new Degree( d1.value + d2.value );
		}

		public static Degree operator -( Degree d1, Degree d2 )
		{
			return new Degree( d1.value - d2.value );
		}

		public static Degree operator -( Degree d )
		{
			return new Degree( -d.value );
		}

		public static Degree operator *( Degree d, float s )
		{
			return new Degree( d.value * s );
		}

		public static Degree operator /( Degree d, float s )
		{
			return new Degree( d.value / s );
		}

		public static bool operator ==( Degree d1, Degree d2 )
		{
			return d1.value == d2.value;
		}

		public static bool operator !=( Degree d1, Degree d2 )
		{
			return d1.value != d2.value;
		}

		public static bool operator <( Degree d1, Degree d2 )
		{
			return d1.value < d2.value;
		}

		public static bool operator >( Degree d1, Degree d2 )
		{
			return d1.value > d2.value;
		}
	}
}
