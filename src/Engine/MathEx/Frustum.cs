using System;
using Engine.Renderer;

namespace Engine.MathEx
{
	/// <summary>
	/// A view volume in world space built the way FrustumUtils.GetFrustumByCamera describes a
	/// camera: it looks along the X axis of the rotation, with Y to the left and Z up. The half
	/// width and height are measured at the far plane; a perspective frustum has its apex at the
	/// origin, an orthographic one keeps the same extents from near to far.
	/// </summary>
	public struct Frustum
	{
		//planes with normals pointing inside: near, far, then the four sides
		Plane[] planes;
		//near corners 0-3, far corners 4-7 (same order)
		Vec3[] points;

		public Frustum( ProjectionTypes projection, Vec3 origin, Quat rotation, float nearDistance,
			float farDistance, float halfWidth, float halfHeight )
		{
			Mat3 axes = rotation.ToMat3();
			Vec3 forward = axes.Item0;
			Vec3 left = axes.Item1;
			Vec3 up = axes.Item2;

			float nearScale = projection == ProjectionTypes.Perspective && farDistance != 0 ?
				nearDistance / farDistance : 1;
			Vec3 nearCenter = origin + forward * nearDistance;
			Vec3 farCenter = origin + forward * farDistance;
			Vec3 nearX = left * ( halfWidth * nearScale );
			Vec3 nearY = up * ( halfHeight * nearScale );
			Vec3 farX = left * halfWidth;
			Vec3 farY = up * halfHeight;

			points = new Vec3[ 8 ];
			points[ 0 ] = nearCenter + nearX + nearY;
			points[ 1 ] = nearCenter - nearX + nearY;
			points[ 2 ] = nearCenter - nearX - nearY;
			points[ 3 ] = nearCenter + nearX - nearY;
			points[ 4 ] = farCenter + farX + farY;
			points[ 5 ] = farCenter - farX + farY;
			points[ 6 ] = farCenter - farX - farY;
			points[ 7 ] = farCenter + farX - farY;

			Vec3 inside = ( nearCenter + farCenter ) * .5f;

			planes = new Plane[ 6 ];
			planes[ 0 ] = Plane.FromPointAndNormal( nearCenter, forward );
			planes[ 1 ] = Plane.FromPointAndNormal( farCenter, -forward );
			for( int n = 0; n < 4; n++ )
			{
				Vec3 far1 = points[ 4 + n ];
				Vec3 far2 = points[ 4 + ( n + 1 ) % 4 ];
				Vec3 near1 = projection == ProjectionTypes.Perspective ? origin : points[ n ];
				Vec3 normal = Vec3.Cross( far2 - far1, near1 - far1 ).GetNormalize();
				Plane plane = Plane.FromPointAndNormal( far1, normal );
				if( plane.GetDistance( inside ) < 0 )
					plane = new Plane( -plane.Normal, -plane.Distance );
				planes[ 2 + n ] = plane;
			}
		}

		/// <summary>
		/// True when the point is inside or on the frustum.
		/// </summary>
		public bool IsIntersects( Vec3 point )
		{
			for( int n = 0; n < planes.Length; n++ )
			{
				if( planes[ n ].GetDistance( point ) < 0 )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Plane test only: false when the box lies wholly outside one of the planes. Some boxes
		/// near the edges pass without touching the frustum.
		/// </summary>
		public bool IsIntersectsFast( ref Bounds bounds )
		{
			Vec3 center = bounds.GetCenter();
			Vec3 halfSize = bounds.Maximum - center;
			for( int n = 0; n < planes.Length; n++ )
			{
				if( planes[ n ].GetSide( ref center, ref halfSize ) == Plane.Side.Negative )
					return false;
			}
			return true;
		}

		/// <summary>
		/// The plane test of <see cref="IsIntersectsFast"/>, then also false when all the frustum
		/// corners lie beyond one face of the box.
		/// </summary>
		public bool IsIntersects( ref Bounds bounds )
		{
			if( !IsIntersectsFast( ref bounds ) )
				return false;

			bool allLess = true, allGreater = true;
			for( int axis = 0; axis < 3; axis++ )
			{
				float min = axis == 0 ? bounds.Minimum.X : ( axis == 1 ? bounds.Minimum.Y : bounds.Minimum.Z );
				float max = axis == 0 ? bounds.Maximum.X : ( axis == 1 ? bounds.Maximum.Y : bounds.Maximum.Z );
				allLess = true;
				allGreater = true;
				for( int n = 0; n < 8; n++ )
				{
					Vec3 p = points[ n ];
					float value = axis == 0 ? p.X : ( axis == 1 ? p.Y : p.Z );
					if( value >= min )
						allLess = false;
					if( value <= max )
						allGreater = false;
				}
				if( allLess || allGreater )
					return false;
			}
			return true;
		}
	}
}
