/*
 * Binds the native frustum in OgreMain. Field of view, clip distances, aspect ratio, projection
 * type and ortho window height each have a get/set pair, alongside visibility tests, reflection
 * control and access to the frustum's matrices and planes. Each call takes the native frustum
 * pointer first. Matrix getters return pointers into native memory rather than copies, and the
 * visibility tests return one-byte booleans. Reflection is switched on by enableReflection with a
 * plane and off by disableReflection, and isReflected reports which applies.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreFrustum
	{
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castToMovableObject( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFOVy", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getFOVy( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setFOVy", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setFOVy( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getNearClipDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getNearClipDistance( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setNearClipDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNearClipDistance( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFarClipDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getFarClipDistance( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setFarClipDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setFarClipDistance( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getAspectRatio", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getAspectRatio( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setAspectRatio", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setAspectRatio( void* _this, float value );

		/// <summary>
		/// Returns an opaque native plane pointer for the given index, so the managed side never
		/// sees the plane's layout through this call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFrustumPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getFrustumPlane( void* _this, int index );

		/// <summary>
		/// The enum crosses as its underlying integer, so ProjectionTypes values must keep the
		/// native numbering.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionType", CallingConvention = CallingConvention.Cdecl )]
		public static extern ProjectionTypes
			getProjectionType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setProjectionType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setProjectionType( void* _this, ProjectionTypes value );

		/// <summary>
		/// The corners are passed by reference, and the result is read as a one-byte boolean, not a
		/// four-byte BOOL.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisibleBounds", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			isVisibleBounds( void* _this, ref Vec3 boundsMin, ref Vec3 boundsMax );

		/// <summary>
		/// The point test takes the position by reference and returns a one-byte result, like the
		/// bounds and sphere tests.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisiblePoint", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			isVisiblePoint( void* _this, ref Vec3 point );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisibleSphere", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			isVisibleSphere( void* _this, ref Vec3 center, float radius );

		/// <summary>
		/// The plane is passed by reference as the managed Plane struct, so its field layout has to
		/// match what native code reads.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_enableReflection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			enableReflection( void* _this, ref Plane plane );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_disableReflection", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			disableReflection( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isReflected", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			isReflected( void* _this );

		/// <summary>
		/// Returns a pointer into native memory. Dereferencing it copies the OgreMatrix4, while
		/// keeping the pointer means later reads see whatever the native frustum holds there.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getReflectionMatrix", CallingConvention = CallingConvention.Cdecl )]
		public static extern OgreMatrix4*
			getReflectionMatrix( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getReflectionPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getReflectionPlane( void* _this );

		/// <summary>
		/// planes is a raw pointer to an array of planeCount entries. Memory taken from a managed
		/// array has to stay pinned, for example with fixed, while the call runs.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setRenderClipPlanesForAll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setRenderClipPlanesForAll( void* _this, void* planes, int planeCount );

		/// <summary>
		/// Each projection matrix getter returns a native pointer, read the same way as
		/// getReflectionMatrix.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrixRS", CallingConvention = CallingConvention.Cdecl )]
		public static extern OgreMatrix4*
			getProjectionMatrixRS( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrixWithRSDepth", CallingConvention = CallingConvention.Cdecl )]
		public static extern OgreMatrix4*
			getProjectionMatrixWithRSDepth( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrix", CallingConvention = CallingConvention.Cdecl )]
		public static extern OgreMatrix4*
			getProjectionMatrix( void* _this );

		/// <summary>
		/// The view matrix also comes back as a pointer to native memory.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getViewMatrix", CallingConvention = CallingConvention.Cdecl )]
		public static extern OgreMatrix4*
			getViewMatrix( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getOrthoWindowHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getOrthoWindowHeight( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setOrthoWindowHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setOrthoWindowHeight( void* _this, float value );
	}
}
