using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// An axis-aligned box. <see cref="Cleared"/> (minimum above maximum) holds no point; adding
	/// points or bounds to it grows it from nothing.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Bounds
	{
		public Vec3 Minimum;
		public Vec3 Maximum;

		public static readonly Bounds Zero = new Bounds( Vec3.Zero, Vec3.Zero );
		public static readonly Bounds Cleared = new Bounds( new Vec3( 1e30f, 1e30f, 1e30f ), new Vec3( -1e30f, -1e30f, -1e30f ) );

		public Bounds( Vec3 minimum, Vec3 maximum )
		{
			Minimum = minimum;
			Maximum = maximum;
		}

		public Bounds( Vec3 point )
		{
			Minimum = point;
			Maximum = point;
		}

		public Bounds( float minX, float minY, float minZ, float maxX, float maxY, float maxZ )
		{
			Minimum = new Vec3( minX, minY, minZ );
			Maximum = new Vec3( maxX, maxY, maxZ );
		}

		public bool IsCleared()
		{
			return Minimum.X > Maximum.X;
		}

		public void Add( Vec3 point )
		{
			if( point.X < Minimum.X ) Minimum.X = point.X;
			if( point.Y < Minimum.Y ) Minimum.Y = point.Y;
			if( point.Z < Minimum.Z ) Minimum.Z = point.Z;
			if( point.X > Maximum.X ) Maximum.X = point.X;
			if( point.Y > Maximum.Y ) Maximum.Y = point.Y;
			if( point.Z > Maximum.Z ) Maximum.Z = point.Z;
		}

		public void Add( Bounds bounds )
		{
			if( bounds.Minimum.X < Minimum.X ) Minimum.X = bounds.Minimum.X;
			if( bounds.Minimum.Y < Minimum.Y ) Minimum.Y = bounds.Minimum.Y;
			if( bounds.Minimum.Z < Minimum.Z ) Minimum.Z = bounds.Minimum.Z;
			if( bounds.Maximum.X > Maximum.X ) Maximum.X = bounds.Maximum.X;
			if( bounds.Maximum.Y > Maximum.Y ) Maximum.Y = bounds.Maximum.Y;
			if( bounds.Maximum.Z > Maximum.Z ) Maximum.Z = bounds.Maximum.Z;
		}

		public void Expand( float distance )
		{
			Expand( new Vec3( distance, distance, distance ) );
		}

		public void Expand( Vec3 distance )
		{
			Minimum -= distance;
			Maximum += distance;
		}

		public Vec3 GetCenter()
		{
			return ( Minimum + Maximum ) * .5f;
		}

		public void GetCenter( out Vec3 result )
		{
			result = ( Minimum + Maximum ) * .5f;
		}

		public Vec3 GetSize()
		{
			return Maximum - Minimum;
		}

		public void GetSize( out Vec3 result )
		{
			result = Maximum - Minimum;
		}

		public bool IsContainsBounds( ref Bounds bounds )
		{
			return bounds.Minimum.X >= Minimum.X && bounds.Minimum.Y >= Minimum.Y && bounds.Minimum.Z >= Minimum.Z &&
				bounds.Maximum.X <= Maximum.X && bounds.Maximum.Y <= Maximum.Y && bounds.Maximum.Z <= Maximum.Z;
		}

		/// <summary>
		/// True when the boxes overlap or touch.
		/// </summary>
		public bool IsIntersectsBounds( ref Bounds bounds )
		{
			return bounds.Maximum.X >= Minimum.X && bounds.Maximum.Y >= Minimum.Y && bounds.Maximum.Z >= Minimum.Z &&
				bounds.Minimum.X <= Maximum.X && bounds.Minimum.Y <= Maximum.Y && bounds.Minimum.Z <= Maximum.Z;
		}

		/// <summary>
		/// The side of the plane the whole box lies on, or Both when the plane crosses it.
		/// </summary>
		public Plane.Side GetPlaneSide( Plane plane )
		{
			Vec3 center = GetCenter();
			Vec3 halfSize = Maximum - center;
			return plane.GetSide( ref center, ref halfSize );
		}

		/// <summary>
		/// Whether the ray segment (see <see cref="Ray"/>) meets the box; <paramref name="scale"/> is
		/// the t where it enters (0 when the origin is inside).
		/// </summary>
		public bool RayIntersection( ref Ray ray, out float scale )
		{
			float tMin = 0;
			float tMax = 1;

			for( int axis = 0; axis < 3; axis++ )
			{
				float origin = axis == 0 ? ray.Origin.X : ( axis == 1 ? ray.Origin.Y : ray.Origin.Z );
				float direction = axis == 0 ? ray.Direction.X : ( axis == 1 ? ray.Direction.Y : ray.Direction.Z );
				float min = axis == 0 ? Minimum.X : ( axis == 1 ? Minimum.Y : Minimum.Z );
				float max = axis == 0 ? Maximum.X : ( axis == 1 ? Maximum.Y : Maximum.Z );

				if( direction == 0 )
				{
					if( origin < min || origin > max )
					{
						scale = 0;
						return false;
					}
					continue;
				}

				float inv = 1.0f / direction;
				float t1 = ( min - origin ) * inv;
				float t2 = ( max - origin ) * inv;
				if( t1 > t2 )
				{
					float t = t1;
					t1 = t2;
					t2 = t;
				}
				if( t1 > tMin )
					tMin = t1;
				if( t2 < tMax )
					tMax = t2;
				if( tMin > tMax )
				{
					scale = 0;
					return false;
				}
			}

			scale = tMin;
			return true;
		}

		public bool RayIntersection( Ray ray, out float scale )
		{
			return RayIntersection( ref ray, out scale );
		}

		public bool RayIntersection( ref Ray ray )
		{
			float scale;
			return RayIntersection( ref ray, out scale );
		}

		/// <summary>
		/// The X, Y extent of the box.
		/// </summary>
		public void ToRect( out Rect result )
		{
			result = new Rect( Minimum.X, Minimum.Y, Maximum.X, Maximum.Y );
		}

		public override bool Equals( object obj )
		{
			return obj is Bounds && this == (Bounds)obj;
		}

		public override int GetHashCode()
		{
			return Minimum.GetHashCode() ^ ( Maximum.GetHashCode() * 397 );
		}

		public override string ToString()
		{
			return string.Format( "{0} {1}", Minimum, Maximum );
		}

		public static Bounds operator +( Vec3 offset, Bounds bounds )
		{
			return new Bounds( bounds.Minimum + offset, bounds.Maximum + offset );
		}

		public static bool operator ==( Bounds b1, Bounds b2 )
		{
			return b1.Minimum == b2.Minimum && b1.Maximum == b2.Maximum;
		}

		public static bool operator !=( Bounds b1, Bounds b2 )
		{
			return !( b1 == b2 );
		}
	}
}
