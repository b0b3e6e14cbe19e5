/*
 * Controls a native camera frustum through its raw pointer: field of view, clip distances, aspect
 * ratio, projection type, reflection and visibility tests. Scalars are passed by value, while
 * vectors and planes are passed by reference so native code reads the managed struct in place.
 * Matrices and planes come back as pointers into native memory rather than copies, so the caller
 * must read them at once. Reflection is a state that enableReflection switches on and
 * disableReflection switches off, and isReflected reports it.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct NativeFrustum
	{
		/// <summary>
		/// The cast is done on the native side because a C++ base-class pointer can differ from the
		/// derived pointer, so thisObject must not be reused directly as a movable object.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToMovableObject( void* thisObject );

		/// <summary>
		/// The angle crosses as a plain float, but the native type is Radian, so values are in
		/// radians: for example, a 45 degree field of view is about 0.785.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFOVy", CallingConvention = CallingConvention.Cdecl )]//Radian getFOVy() const;
		public static extern unsafe float getFOVy( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setFOVy", CallingConvention = CallingConvention.Cdecl )]//void setFOVy(Radian fovy);
		public static extern unsafe void setFOVy( void* thisObject, float fovy );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getNearClipDistance", CallingConvention = CallingConvention.Cdecl )]//virtual Real getNearClipDistance() const;
		public static extern unsafe float getNearClipDistance( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setNearClipDistance", CallingConvention = CallingConvention.Cdecl )]//virtual void setNearClipDistance(Real nearDist);
		public static extern unsafe void setNearClipDistance( void* thisObject, float nearDist );
		
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFarClipDistance", CallingConvention = CallingConvention.Cdecl )]//virtual Real getFarClipDistance() const;
		public static extern unsafe float getFarClipDistance( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setFarClipDistance", CallingConvention = CallingConvention.Cdecl )]//virtual void setFarClipDistance(Real farDist);
		public static extern unsafe void setFarClipDistance( void* thisObject, float farDist );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getAspectRatio", CallingConvention = CallingConvention.Cdecl )]//Real getAspectRatio() const;
		public static extern unsafe float getAspectRatio( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setAspectRatio", CallingConvention = CallingConvention.Cdecl )]//void setAspectRatio(Real ratio);
		public static extern unsafe void setAspectRatio( void* thisObject, float ratio );

		/// <summary>
		/// Returns an untyped pointer to a plane held by the frustum; plane is the index of the
		/// side to fetch, passed as an int.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getFrustumPlane", CallingConvention = CallingConvention.Cdecl )]//const Plane& getFrustumPlane(unsigned short plane) const;
		public static extern unsafe void* getFrustumPlane( void* thisObject, int plane );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionType", CallingConvention = CallingConvention.Cdecl )]//ProjectionType getProjectionType() const;
		public static extern unsafe ProjectionTypes getProjectionType( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setProjectionType", CallingConvention = CallingConvention.Cdecl )]//void setProjectionType(ProjectionType projType);
		public static extern unsafe void setProjectionType( void* thisObject, ProjectionTypes projType );

		/// <summary>
		/// The box is given as its min and max corners instead of a native box, and the native
		/// culledBy output is not exposed, so only the yes or no answer comes back.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisibleBounds", CallingConvention = CallingConvention.Cdecl )]//bool isVisible(const AxisAlignedBox& bound, FrustumPlane* culledBy = 0) const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isVisibleBounds( void* thisObject, ref Vec3 min, ref Vec3 max );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisiblePoint", CallingConvention = CallingConvention.Cdecl )]//Is a point visible in the frustum?
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isVisiblePoint( void* thisObject, ref Vec3 vert );
		/// <summary>
		/// The sphere is given as a center and a radius; as with the other tests, the one-byte
		/// native bool is marshalled as I1.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isVisibleSphere", CallingConvention = CallingConvention.Cdecl )]//bool isVisible(const Sphere& sphere, FrustumPlane* culledBy = 0) const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isVisibleSphere( void* thisObject, ref Vec3 center, float radius );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_enableReflection", CallingConvention = CallingConvention.Cdecl )]//Enables or disables reflection transforms.Inside the reflection transform, all the relevant bits of the matrix calculations are set to support rendering a reflection. You will need to use disableReflection to turn it off.The plane with respect to which the frustum will be reflected
		public static extern unsafe void enableReflection( void* thisObject, ref Plane p );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_disableReflection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void disableReflection( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_isReflected", CallingConvention = CallingConvention.Cdecl )]//bool isReflected() const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isReflected( void* thisObject );
		/// <summary>
		/// Returns a pointer to a matrix held by the native frustum; copy the matrix rather than
		/// keeping the pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getReflectionMatrix", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe Matrix4Data* getReflectionMatrix( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getReflectionPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getReflectionPlane( void* thisObject );

		/// <summary>
		/// inPlanes is an untyped pointer to a native plane list, and reset is passed as a plain
		/// int rather than a marshalled bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setRenderClipPlanesForAll", CallingConvention = CallingConvention.Cdecl )]//virtual void setRenderClipPlanesForAll( const Ogre::PlaneList& inPlanes, bool reset );
		public static extern unsafe void setRenderClipPlanesForAll( void* thisObject, void* inPlanes, int reset );

		/// <summary>
		/// Like getProjectionMatrix and getViewMatrix below, these return pointers to native
		/// matrices, not copies, and each variant is computed on the native side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrixRS", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe Matrix4Data* getProjectionMatrixRS( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrixWithRSDepth", CallingConvention = CallingConvention.Cdecl )]//virtual const Matrix4& getProjectionMatrixWithRSDepth() const;
		public static extern unsafe Matrix4Data* getProjectionMatrixWithRSDepth( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getProjectionMatrix", CallingConvention = CallingConvention.Cdecl )]//const Matrix4& getProjectionMatrix() const;
		public static extern unsafe Matrix4Data* getProjectionMatrix( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getViewMatrix", CallingConvention = CallingConvention.Cdecl )]//const Matrix4& getViewMatrix() const;
		public static extern unsafe Matrix4Data* getViewMatrix( void* thisObject );

		/// <summary>
		/// The ortho window height is paired with setProjectionType and is read and written as a
		/// plain float.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_getOrthoWindowHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getOrthoWindowHeight( void* thisObject );
		[DllImport( "OgreMain", EntryPoint = "OgreFrustum_setOrthoWindowHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setOrthoWindowHeight( void* thisObject, float h );
	}
}
