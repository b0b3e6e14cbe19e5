using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A floating point RGBA color, laid out like the native renderer's colour value.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct ColorValue
	{
		public float Red;
		public float Green;
		public float Blue;
		public float Alpha;

		public ColorValue( float red, float green, float blue )
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = 1;
		}

		public ColorValue( float red, float green, float blue, float alpha )
		{
			Red = red;
			Green = green;
			Blue = blue;
			Alpha = alpha;
		}

		public override bool Equals( object obj )
		{
			return obj is ColorValue && this == (ColorValue)obj;
		}

		public override int GetHashCode()
		{
			return Red.GetHashCode() ^ ( Green.GetHashCode() * 397 ) ^ ( Blue.GetHashCode() * 7919 ) ^
				( Alpha.GetHashCode() * 104729 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Red, Green, Blue, Alpha );
		}

		public static ColorValue operator +( ColorValue c1, ColorValue c2 )
		{
			return new ColorValue( c1.Red + c2.Red, c1.Green + c2.Green, c1.Blue + c2.Blue, c1.Alpha + c2.Alpha );
		}

		public static ColorValue operator -( ColorValue c1, ColorValue c2 )
		{
			return new ColorValue( c1.Red - c2.Red, c1.Green - c2.Green, c1.Blue - c2.Blue, c1.Alpha - c2.Alpha );
		}

		public static ColorValue operator *( ColorValue c, float s )
		{
			return new ColorValue( c.Red * s, c.Green * s, c.Blue * s, c.Alpha * s );
		}

		public static bool operator ==( ColorValue c1, ColorValue c2 )
		{
			return c1.Red == c2.Red && c1.Green == c2.Green && c1.Blue == c2.Blue && c1.Alpha == c2.Alpha;
		}

		public static bool operator !=( ColorValue c1, ColorValue c2 )
		{
			return !( c1 == c2 );
		}
	}
}
