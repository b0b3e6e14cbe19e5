#region Using directives
using System.Runtime.InteropServices;

using Engine;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Utils;
using Engine.Renderer;
using Interop;
using OgreInterop2;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines the primary interface used to control the appearance of scene.
	/// </summary>
	/// <remarks>
	/// <para>
	/// This class encapsulates the notion of a camera, and contains a
	/// 'forward looking frustum', including the entire field of view which
	/// the eye is looking through. The result of rendering a scene graph
	/// with a Frustum as the eye can be thought of as a visualisation of
	/// what would be seen if the frustum were real, and the renderered
	/// objects real.
	/// </para>
	/// <para>
	/// To a certain extent, this encapsulation is not ideal, since it
	/// combines the definition of a volume with an imager / renderable.
	/// However, it is a practical arrangement since the two are very closely 
	/// linked in limiting the projection of objects onto the view window, and
	/// both require specific individual treatment for each rendering context (e.g viewport).
	/// The Frustum sub-class defines common functionality for cameras,
	/// which has to be defined to require anyway; it also serves as
	/// a useful means for grouping cameras together (e.g so they can
	/// reuse a single managed texture for reflection).
	/// </para>
	/// </remarks>
	[LogicSystemBrowsable( true )]
	public class RenderFrustum : MovableObject
	{
		internal unsafe NativeFrustum* nativeFrustum;

		/// <summary>
		/// Constructor.
		/// </summary>
		internal RenderFrustum()
		{
		}

		internal unsafe void Attach( NativeFrustum* frustum, MovableTypes type )
		{
			nativeFrustum = frustum;
			base.Attach( (NativeMovableObject*)NativeFrustum.castToMovableObject( frustum ), type );
		}

		internal unsafe void Destroy()
		{
			nativeFrustum = null;
		}

		/// <summary>
		/// Sets the vertical field of view.
		/// </summary>
		public unsafe Degree Fov
		{
			get
			{
				return new Radian( NativeFrustum.getFOVy( nativeFrustum ) ).InDegrees();
			}
			set
			{
				NativeFrustum.setFOVy( nativeFrustum, (float)value.InRadians() );
			}
		}

		/// <summary>
		/// Retrieves the near clipping distance.
		/// </summary>
		public unsafe float NearClipDistance
		{
			get
			{
				return NativeFrustum.getNearClipDistance( nativeFrustum );
			}
			set
			{
				NativeFrustum.setNearClipDistance( nativeFrustum, value );
			}
		}

		/// <summary>
		/// Retrieves the far clipping distance.
		/// </summary>
		public unsafe float FarClipDistance
		{
			get
			{
				return NativeFrustum.getFarClipDistance( nativeFrustum );
			}
			set
			{
				if( FarClipDistance == value )
					return;
				NativeFrustum.setFarClipDistance( nativeFrustum, value );
			}
		}

		/// <summary>
		/// Retrieves the cameras absolute aspect ratio (e.g. 1.333).
		/// </summary>
		public unsafe float AspectRatio
		{
			get
			{
				return NativeFrustum.getAspectRatio( nativeFrustum );
			}
			set
			{
				NativeFrustum.setAspectRatio( nativeFrustum, value );
			}
		}

		/// <summary>
		/// Retrieves the specified world-space clip plane.
		/// </summary>
		public unsafe Plane GetFrustumPlane( int index )
		{
			return *(Plane*)NativeFrustum.getFrustumPlane( nativeFrustum, index );
		}

		/// <summary>
		/// Gets or sets the type of projection of the frustum.
		/// </summary>
		public unsafe ProjectionTypes ProjectionType
		{
			get
			{
				return NativeFrustum.getProjectionType( nativeFrustum );
			}
			set
			{
				NativeFrustum.setProjectionType( nativeFrustum, value );
			}
		}

		public unsafe bool IsIntersectsFast( Bounds bounds )
		{
			Vec3 minimum = bounds.Minimum;
			Vec3 maximum = bounds.Maximum;
			return NativeFrustum.isVisibleBounds( nativeFrustum, ref minimum, ref maximum );
		}

		public unsafe bool IsIntersectsFast( Vec3 position )
		{
			return NativeFrustum.isVisiblePoint( nativeFrustum, ref position );
		}

		public unsafe bool IsIntersectsFast( Sphere sphere )
		{
			Vec3 o = sphere.Origin;
			return NativeFrustum.isVisibleSphere( nativeFrustum, ref o, sphere.Radius );
		}

		/// <summary>
		/// Enables reflection of the camera in a plane.
		/// </summary>
		public unsafe void EnableReflection( Plane plane )
		{
			NativeFrustum.enableReflection( nativeFrustum, ref plane );
		}

		public unsafe void DisableReflection()
		{
			NativeFrustum.disableReflection( nativeFrustum );
		}

		public unsafe bool IsReflected()
		{
			return NativeFrustum.isReflected( nativeFrustum );
		}

		public unsafe Mat4 GetReflectionMatrix()
		{
			Matrix4Data* m = NativeFrustum.getReflectionMatrix( nativeFrustum );
			Mat4 mat;
			Matrix4Data.CopyToMat4( m, out mat );
			return mat;
		}

		public unsafe Plane GetReflectionPlane()
		{
			return *(Plane*)NativeFrustum.getReflectionPlane( nativeFrustum );
		}

		public unsafe void SetClipPlanesForAllGeometry( Plane[] planes )
		{
			if( planes != null && planes.Length != 0 )
			{
				fixed( Plane* pPlanes = planes )
				{
					NativeFrustum.setRenderClipPlanesForAll( nativeFrustum, pPlanes, planes.Length );
				}
			}
			else
			{
				NativeFrustum.setRenderClipPlanesForAll( nativeFrustum, null, 0 );
			}
		}

		/// <summary>
		/// Gets the current projection matrix for this frustum, excluding RenderSystem-specific depth range adjustments.
		/// This function returns an OpenGL-style projection matrix that gives depth coordinates in the range of
		/// [-1..1] inclusive, with the exception of when you set setCustomProjectionMatrix(true, proj). In this
		/// case the projection matrix will be returned unchanged.
		/// </summary>
		/// <returns>Projection matrix.</returns>
		public unsafe Mat4 GetProjectionMatrixRS()
		{
			Matrix4Data* m = NativeFrustum.getProjectionMatrixRS( nativeFrustum );
			Mat4 mat;
			Matrix4Data.CopyToMat4( m, out mat );
			return mat;
		}

		/// <summary>
		/// Retrieves the current projection matrix for this frustum including any
		/// RenderSystem-specific depth range modifications.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		///     This differs from getProjectionMatrixRS in that it makes alterations
		///     to the projection matrix based on the current RenderSystem; therefore it
		///     should be used in preference to getProjectionMatrixRS when passing the
		///     projection matrix to a RenderSystem. getProjectionMatrixRS should be reserved
		///     for cases where you specifically want to get the 'intended' view of the
		///     frustum and ignore any RenderSystem manipulations.
		/// </remarks>
		public unsafe Mat4 GetProjectionMatrixWithRSDepth()
		{
			Matrix4Data* m = NativeFrustum.getProjectionMatrixWithRSDepth( nativeFrustum );
			Mat4 mat;
			Matrix4Data.CopyToMat4( m, out mat );
			return mat;
		}

		/// <summary>
		/// Gets the current projection matrix for this frustum, adjusted for the current RenderSystem (includes
		/// any depth range modifications).
		/// </summary>
		/// <returns></returns>
		public unsafe Mat4 GetProjectionMatrix()
		{
			Matrix4Data* m = NativeFrustum.getProjectionMatrix( nativeFrustum );
			Mat4 mat;
			Matrix4Data.CopyToMat4( m, out mat );
			return mat;
		}

		/// <summary>
		/// Gets the current view matrix for this frustum.
		/// </summary>
		/// <returns></returns>
		/// <remarks>
		///     Note that the view matrix will change according to the position and orientation of the frustum. 
		/// <p/>
		/// This method apply the view transform to scene.
		/// </remarks>
		public unsafe Mat4 GetViewMatrix()
		{
			Matrix4Data* m = NativeFrustum.getViewMatrix( nativeFrustum );
			Mat4 mat;
			Matrix4Data.CopyToMat4( m, out mat );
			return mat;
		}

		public unsafe float OrthoWindowHeight
		{
			get
			{
				return NativeFrustum.getOrthoWindowHeight( nativeFrustum );
			}
			set
			{
				NativeFrustum.setOrthoWindowHeight( nativeFrustum, value );
			}
		}
	}
}
