using System;

namespace Engine.MathEx
{
	/// <summary>
	/// Single-precision math helpers. The "16" variants are the fast forms of the same functions;
	/// here they compute the exact values.
	/// </summary>
	public static class MathFunctions
	{
		public const float PI = (float)Math.PI;
		public const float TwoPI = (float)( Math.PI * 2 );
		public const float HalfPI = (float)( Math.PI / 2 );

		public static float Sqrt( float value )
		{
			return (float)Math.Sqrt( value );
		}

		public static float Sin( float angle )
		{
			return (float)Math.Sin( angle );
		}

		public static float Sin( Radian angle )
		{
			return (float)Math.Sin( (float)angle );
		}

		public static float Cos( float angle )
		{
			return (float)Math.Cos( angle );
		}

		public static float Cos( Radian angle )
		{
			return (float)Math.Cos( (float)angle );
		}

		public static float Tan( float angle )
		{
			return (float)Math.Tan( angle );
		}

		public static float Sin16( float angle )
		{
			return (float)Math.Sin( angle );
		}

		public static float Cos16( float angle )
		{
			return (float)Math.Cos( angle );
		}

		/// <summary>
		/// The angle of the point (x, y), as Math.Atan2( y, x ).
		/// </summary>
		public static float ATan16( float y, float x )
		{
			return (float)Math.Atan2( y, x );
		}

		public static void Clamp( ref float value, float min, float max )
		{
			if( value < min )
				value = min;
			else if( value > max )
				value = max;
		}
	}
}
