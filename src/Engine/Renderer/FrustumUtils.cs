/*
 * Builds culling view volumes from a camera's position, orientation, clip distances and
 * projection, in single precision (Frustum) and double precision (FrustumD). Both methods follow
 * the same steps. They read the camera's pose, mirror it when the camera is reflected, and turn
 * the direction and up vectors into an orientation. They then work out the half extents of the
 * view window before constructing the result.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines helper methods for the frustum.
	/// </summary>
	public static class FrustumUtils
	{
		/// <summary>
		/// Creates a <see cref="Frustum"/> by the specified camera.
		/// </summary>
		/// <param name="camera">The camera to create frustum.</param>
		/// <returns>The created frustum.</returns>
		public static Frustum GetFrustumByCamera( Camera camera )
		{
			// The perspective window size is scaled by the far distance, so a zero far distance
			// would yield a zero-sized window.
			if( camera.FarClipDistance == 0 )
				Log.Fatal( "FrustumUtils: GetFrustumByCamera: camera.FarClipDistance == 0." );

			Vec3 position = camera.Position;
			Vec3 direction = camera.Direction;
			Vec3 up = camera.Up;

			// The position goes through the full 4x4 matrix, which includes translation. Direction
			// and up only take its 3x3 part, because vectors are rotated or mirrored but never
			// translated.
			if( camera.IsReflected() )
			{
				//need to reflect stuff (for example culling an object against a reflected camera)
				Mat4 reflectMatrix = camera.GetReflectionMatrix();
				Mat3 rotationMat = reflectMatrix.ToMat3();

				position = reflectMatrix * position;
				direction = rotationMat * direction;
				up = rotationMat * up;
			}

			// The rotation basis is x = direction, y = -(direction × up) and z = up.
			Quat orient = new Mat3( direction, -Vec3.Cross( direction, up ), up ).ToQuat();

			//calc window size
			float width;
			float height;

			if( camera.ProjectionType == ProjectionTypes.Perspective )
			{
				// Example: Fov 90° gives tan(45°) = 1. With far 100 and aspect 1.5, width = 150
				// and height = 100, which are half extents at the far plane.
				float f = MathFunctions.Tan( camera.Fov.InRadians() / 2f );
				width = f * camera.FarClipDistance * camera.AspectRatio;
				height = f * camera.FarClipDistance;
			}
			else
			{
				// Example: OrthoWindowHeight 10 with aspect 2 gives height 5 and width 10, again
				// half extents.
				width = ( camera.OrthoWindowHeight * 0.5f ) * camera.AspectRatio;
				height = camera.OrthoWindowHeight * 0.5f;
			}

			return new Frustum( camera.ProjectionType, position, orient, camera.NearClipDistance,
				camera.FarClipDistance, width, height );
		}


		/// <summary>
		/// Creates a <see cref="FrustumD"/> by the specified camera.
		/// </summary>
		/// <param name="camera">The camera to create frustum.</param>
		/// <returns>The created frustum.</returns>
		public static FrustumD GetFrustumDByCamera( Camera camera )
		{
			if( camera.FarClipDistance == 0 )
				Log.Fatal( "FrustumUtils: GetFrustumDByCamera: camera.FarClipDistance == 0." );

			// The camera supplies single-precision values, so the double version gains precision
			// only in the math done after conversion.
			Vec3D position = camera.Position.ToVec3D();
			Vec3D direction = camera.Direction.ToVec3D();
			Vec3D up = camera.Up.ToVec3D();

			if( camera.IsReflected() )
			{
				//need to reflect stuff (for example culling an object against a reflected camera)
				Mat4D reflectMatrix = camera.GetReflectionMatrix().ToMat4D();
				Mat3D rotationMat = reflectMatrix.ToMat3D();

				position = reflectMatrix * position;
				direction = rotationMat * direction;
				up = rotationMat * up;
			}

			QuatD orient = new Mat3D( direction, -Vec3D.Cross( direction, up ), up ).ToQuatD();

			//calc window size
			double width;
			double height;

			if( camera.ProjectionType == ProjectionTypes.Perspective )
			{
				var f = Math.Tan( camera.Fov.InRadians() / 2.0 );
				width = f * camera.FarClipDistance * camera.AspectRatio;
				height = f * camera.FarClipDistance;
			}
			else
			{
				width = ( camera.OrthoWindowHeight * 0.5 ) * camera.AspectRatio;
				height = camera.OrthoWindowHeight * 0.5;
			}

			return new FrustumD( camera.ProjectionType, position, orient, (double)camera.NearClipDistance,
				(double)camera.FarClipDistance, width, height );
		}
	}
}
