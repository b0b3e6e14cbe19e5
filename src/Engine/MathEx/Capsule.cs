using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A capsule: the segment Point1-Point2 swept by a sphere of Radius.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Capsule
	{
		public Vec3 Point1;
		public Vec3 Point2;
		public float Radius;

		public Capsule( Vec3 point1, Vec3 point2, float radius )
		{
			Point1 = point1;
			Point2 = point2;
			Radius = radius;
		}

		public Vec3 GetCenter()
		{
			return ( Point1 + Point2 ) * .5f;
		}

		/// <summary>
		/// The unit direction from Point1 to Point2.
		/// </summary>
		public Vec3 GetDirection()
		{
			return ( Point2 - Point1 ).GetNormalize();
		}

		/// <summary>
		/// The length of the segment (without the caps).
		/// </summary>
		public float GetLength()
		{
			return ( Point2 - Point1 ).Length();
		}

		public override string ToString()
		{
			return string.Format( "{0}; {1}; {2}", Point1, Point2, Radius );
		}
	}
}
