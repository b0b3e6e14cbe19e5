using System;
using System.Globalization;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// A plane Dot( Normal, p ) + Distance = 0, laid out like the native renderer's plane (normal
	/// then distance; RenderFrustum reads the native planes in place). Points with
	/// Dot( Normal, p ) + Distance &gt; 0 are on the positive side.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Plane
	{
		public Vec3 Normal;
		public float Distance;

		public enum Side
		{
			/// <summary>On the plane (for a point), or crossing it (for a box).</summary>
			No,
			Positive,
			Negative,
		}

		public Plane( Vec3 normal, float distance )
		{
			Normal = normal;
			Distance = distance;
		}

		public Plane( float a, float b, float c, float d )
		{
			Normal = new Vec3( a, b, c );
			Distance = d;
		}

		public static Plane FromPointAndNormal( Vec3 point, Vec3 normal )
		{
			return new Plane( normal, -Vec3.Dot( normal, point ) );
		}

		public static Plane FromPoints( Vec3 point0, Vec3 point1, Vec3 point2 )
		{
			Vec3 normal = Vec3.Cross( point1 - point0, point2 - point0 ).GetNormalize();
			return FromPointAndNormal( point0, normal );
		}

		public float GetDistance( Vec3 point )
		{
			return Vec3.Dot( Normal, point ) + Distance;
		}

		public Side GetSide( Vec3 point )
		{
			float distance = GetDistance( point );
			if( distance > 0 )
				return Side.Positive;
			if( distance < 0 )
				return Side.Negative;
			return Side.No;
		}

		/// <summary>
		/// The side of an axis-aligned box given by its center and half size: Positive or
		/// Negative when the whole box lies there, No when the plane crosses it.
		/// </summary>
		public Side GetSide( ref Vec3 center, ref Vec3 halfSize )
		{
			float distance = GetDistance( center );
			float maxAbsDistance = Math.Abs( Normal.X * halfSize.X ) + Math.Abs( Normal.Y * halfSize.Y ) +
				Math.Abs( Normal.Z * halfSize.Z );

			if( distance < -maxAbsDistance )
				return Side.Negative;
			if( distance > maxAbsDistance )
				return Side.Positive;
			return Side.No;
		}

		public Side GetSide( Bounds bounds )
		{
			Vec3 center = bounds.GetCenter();
			Vec3 halfSize = bounds.Maximum - center;
			return GetSide( ref center, ref halfSize );
		}

		/// <summary>
		/// Where the ray segment meets the plane: t along the ray (see <see cref="Ray"/>). False when
		/// the ray is parallel to the plane.
		/// </summary>
		public bool RayIntersection( Ray ray, out float scale )
		{
			float denominator = Vec3.Dot( Normal, ray.Direction );
			if( Math.Abs( denominator ) < 1e-10f )
			{
				scale = 0;
				return false;
			}
			scale = -GetDistance( ray.Origin ) / denominator;
			return true;
		}

		public override bool Equals( object obj )
		{
			return obj is Plane && this == (Plane)obj;
		}

		public override int GetHashCode()
		{
			return Normal.GetHashCode() ^ ( Distance.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( CultureInfo.InvariantCulture, "{0} {1} {2} {3}", Normal.X, Normal.Y, Normal.Z, Distance );
		}

		public static bool operator ==( Plane p1, Plane p2 )
		{
			return p1.Normal == p2.Normal && p1.Distance == p2.Distance;
		}

		public static bool operator !=( Plane p1, Plane p2 )
		{
			return !( p1 == p2 );
		}
	}
}
