using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A sphere given by its center (Origin) and Radius.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Sphere
	{
		public Vec3 Origin;
		public float Radius;

		public Sphere( Vec3 origin, float radius )
		{
			Origin = origin;
			Radius = radius;
		}

		/// <summary>
		/// True when the point of <paramref name="bounds"/> nearest to the center is within the radius.
		/// </summary>
		public bool IsIntersectsBounds( ref Bounds bounds )
		{
			float distanceSqr = 0;
			distanceSqr += AxisDistanceSqr( Origin.X, bounds.Minimum.X, bounds.Maximum.X );
			distanceSqr += AxisDistanceSqr( Origin.Y, bounds.Minimum.Y, bounds.Maximum.Y );
			distanceSqr += AxisDistanceSqr( Origin.Z, bounds.Minimum.Z, bounds.Maximum.Z );
			return distanceSqr <= Radius * Radius;
		}

		static float AxisDistanceSqr( float value, float min, float max )
		{
			if( value < min )
				return ( min - value ) * ( min - value );
			if( value > max )
				return ( value - max ) * ( value - max );
			return 0;
		}

		public void ToBounds( out Bounds result )
		{
			Vec3 r = new Vec3( Radius, Radius, Radius );
			result = new Bounds( Origin - r, Origin + r );
		}

		public override string ToString()
		{
			return string.Format( "{0}; {1}", Origin, Radius );
		}
	}
}
