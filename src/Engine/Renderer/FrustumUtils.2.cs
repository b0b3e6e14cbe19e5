/*
 * Builds a world-space Frustum that matches the camera's view. When the camera is reflected, the
 * position and axes are first mirrored through the camera's reflection matrix. The far-plane half
 * extents come from the field of view for perspective cameras, and from the ortho window height
 * otherwise.
 */
#region Using directives
using Engine.MathEx;
#endregion


namespace Engine.Renderer
{
	/// <summary>
	/// Defines a helper class for the frustum.
	/// </summary>
	public static class FrustumUtils
	{
		/// <summary>
		/// Get the frustum by the camera.
		/// </summary>
		/// <param name="camera">The camera.</param>
		/// <returns>The frustum.</returns>
		public static Frustum GetFrustumByCamera( Camera camera )
		{
			// Half extents are measured at the far plane, so a zero far distance would make them
			// zero in perspective mode.
			if( camera.FarClipDistance == 0.0f )
				Log.Fatal( "FrustumUtils: GetFrustumByCamera: camera.FarClipDistance == 0." );


			Vec3 position = camera.Position;
			Vec3 direction = camera.Direction;
			Vec3 up = camera.Up;


			//reflection
			if( camera.IsReflected() )
			{
				Mat4 reflectionMatrix = camera.GetReflectionMatrix();

				// Direction and up go through only the 3x3 part, so the matrix's translation moves
				// the position but not these two vectors.
				Mat3 reflectionMatrix2 = reflectionMatrix.ToMat3();

				position = reflectionMatrix * position;
				direction = reflectionMatrix2 * direction;
				up = reflectionMatrix2 * up;
			}
			//end reflection


			Quat rotation = new Mat3( direction, -Vec3.Cross( direction, up ), up ).ToQuat();


			float halfWidth, halfHeight;

			if( camera.ProjectionType == ProjectionTypes.Perspective )
			{
				// Example: a 90 degree Fov gives tan(45°) = 1, so with a far distance of 100 and
				// an aspect of 1.5 the half width is 150 and the half height is 100.
				var tan = MathFunctions.Tan( (float)( camera.Fov.InRadians() / 2.0f ) );

				halfWidth = tan * camera.FarClipDistance * camera.AspectRatio;
				halfHeight = tan * camera.FarClipDistance;
			}
			else
			{
				halfWidth = camera.OrthoWindowHeight * 0.5f * camera.AspectRatio;
				halfHeight = camera.OrthoWindowHeight * 0.5f;
			}


			Frustum frustum = new Frustum( camera.ProjectionType, position, rotation, camera.NearClipDistance,
				camera.FarClipDistance, halfWidth, halfHeight );
			return frustum;
		}
	}
}
