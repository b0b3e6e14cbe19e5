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

		//the sides of the native renderer's plane
		public enum Side
		{
			No,
			Positive,
			Negative,
			Both,
		}

		public Plane( Vec3 normal, float distance )
		{
			Normal = normal;
			Distance = distance;
		}

		public static Plane FromPointAndNormal( Vec3 point, Vec3 normal )
		{
			return new Plane( normal, -Vec3.Dot( normal, point ) );
		}

		public float GetDistance( Vec3 point )
		{
			return Vec3.Dot( Normal, point ) + Distance;
		}

		/// <summary>
		/// The side of an axis-aligned box given by its center and half size: Positive or
		/// Negative when the whole box lies there, Both when the plane crosses it.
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
			return Side.Both;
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
