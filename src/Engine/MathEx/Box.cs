using System;
using System.Runtime.InteropServices;

namespace Engine.MathEx
{
	/// <summary>
	/// An oriented box: Center, half sizes along its own axes (Extents) and the axes as the
	/// columns of Axis.
	/// </summary>
	[StructLayout( LayoutKind.Sequential )]
	public struct Box
	{
		public Vec3 Center;
		public Vec3 Extents;
		public Mat3 Axis;

		public Box( Vec3 center, Vec3 extents, Mat3 axis )
		{
			Center = center;
			Extents = extents;
			Axis = axis;
		}

		/// <summary>
		/// The eight corners: 0-3 go round the face at -Z (box space), 4-7 round the face at +Z
		/// in the same order, so corner n and n + 4 share an edge.
		/// </summary>
		public void ToPoints( ref Vec3[] points )
		{
			if( points == null || points.Length < 8 )
				points = new Vec3[ 8 ];
			Vec3 x = Axis.Item0 * Extents.X;
			Vec3 y = Axis.Item1 * Extents.Y;
			Vec3 z = Axis.Item2 * Extents.Z;
			points[ 0 ] = Center - x - y - z;
			points[ 1 ] = Center + x - y - z;
			points[ 2 ] = Center + x + y - z;
			points[ 3 ] = Center - x + y - z;
			points[ 4 ] = Center - x - y + z;
			points[ 5 ] = Center + x - y + z;
			points[ 6 ] = Center + x + y + z;
			points[ 7 ] = Center - x + y + z;
		}

		public bool IsContainsPoint( Vec3 point )
		{
			Vec3 diff = point - Center;
			return Math.Abs( Vec3.Dot( diff, Axis.Item0 ) ) <= Extents.X &&
				Math.Abs( Vec3.Dot( diff, Axis.Item1 ) ) <= Extents.Y &&
				Math.Abs( Vec3.Dot( diff, Axis.Item2 ) ) <= Extents.Z;
		}

		/// <summary>
		/// True when every corner of <paramref name="bounds"/> lies in the box.
		/// </summary>
		public bool IsContainsBounds( ref Bounds bounds )
		{
			Vec3 min = bounds.Minimum;
			Vec3 max = bounds.Maximum;
			for( int n = 0; n < 8; n++ )
			{
				Vec3 corner = new Vec3( ( n & 1 ) != 0 ? max.X : min.X, ( n & 2 ) != 0 ? max.Y : min.Y,
					( n & 4 ) != 0 ? max.Z : min.Z );
				if( !IsContainsPoint( corner ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Separating axis test against an axis-aligned box (the three world axes, the three box
		/// axes and their nine cross products).
		/// </summary>
		public bool IsIntersectsBounds( ref Bounds bounds )
		{
			Vec3 boundsCenter = bounds.GetCenter();
			Vec3 boundsHalf = bounds.Maximum - boundsCenter;
			Vec3 diff = Center - boundsCenter;

			Vec3[] boxAxes = new Vec3[] { Axis.Item0, Axis.Item1, Axis.Item2 };
			Vec3[] worldAxes = new Vec3[] { Vec3.XAxis, Vec3.YAxis, Vec3.ZAxis };

			for( int n = 0; n < 3; n++ )
			{
				if( IsSeparatedBy( worldAxes[ n ], ref diff, ref boundsHalf, boxAxes ) )
					return false;
				if( IsSeparatedBy( boxAxes[ n ], ref diff, ref boundsHalf, boxAxes ) )
					return false;
			}
			for( int i = 0; i < 3; i++ )
			{
				for( int j = 0; j < 3; j++ )
				{
					Vec3 axis = Vec3.Cross( worldAxes[ i ], boxAxes[ j ] );
					if( axis.LengthSqr() < 1e-12f )
						continue;
					if( IsSeparatedBy( axis, ref diff, ref boundsHalf, boxAxes ) )
						return false;
				}
			}
			return true;
		}

		bool IsSeparatedBy( Vec3 axis, ref Vec3 diff, ref Vec3 boundsHalf, Vec3[] boxAxes )
		{
			float boundsRadius = Math.Abs( axis.X ) * boundsHalf.X + Math.Abs( axis.Y ) * boundsHalf.Y +
				Math.Abs( axis.Z ) * boundsHalf.Z;
			float boxRadius = Math.Abs( Vec3.Dot( axis, boxAxes[ 0 ] ) ) * Extents.X +
				Math.Abs( Vec3.Dot( axis, boxAxes[ 1 ] ) ) * Extents.Y +
				Math.Abs( Vec3.Dot( axis, boxAxes[ 2 ] ) ) * Extents.Z;
			return Math.Abs( Vec3.Dot( axis, diff ) ) > boundsRadius + boxRadius;
		}

		public override string ToString()
		{
			return string.Format( "{0}; {1}; {2}", Center, Extents, Axis );
		}
	}
}
