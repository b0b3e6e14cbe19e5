/*
 * Declares the native calls that managed code uses on a mesh handle. They cover submeshes (count,
 * get, create, name), levels of detail (generated from a distance array, added from another mesh,
 * read back or removed), edge lists and shadow-volume preparation, tangent generation, skeleton
 * and animations, bounds, buffer usage and reload. Every call takes the mesh pointer first and
 * uses Cdecl. Strings come back as IntPtr for the caller to marshal, while Vec3,
 * VertexElementSemantic, ProgressiveMeshVertexReductionQuota and HardwareBuffer.Usage cross as raw
 * values, so their layouts and numbering must match the native side.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace Interop.Mesh
{
	internal struct MeshInterop
	{
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_Delete( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_setSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_setSkeletonName( void* mesh, string skeletonName );

		/// <summary>
		/// Returns a pointer to the native name of the submesh at index; the caller converts it
		/// into a managed string.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getSubMeshName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMeshPtr_getSubMeshName( void* mesh, int index );

		/// <summary>
		/// The argument order is name first, then index, which is the reverse of getSubMeshName.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_nameSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_nameSubMesh( void* mesh, string name, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getLodLevel_fromDepthSquared", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float OgreMeshPtr_getLodLevel_fromDepthSquared( void* mesh, int index );

		/// <summary>
		/// The manual level's mesh name comes back as native text that the caller marshals, like
		/// the other IntPtr results here.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getLodLevel_manualName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMeshPtr_getLodLevel_manualName( void* mesh, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMeshPtr_getName( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getNumSubMeshes", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreMeshPtr_getNumSubMeshes( void* mesh );

		/// <summary>
		/// Valid indices run from 0 to getNumSubMeshes minus one.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_getSubMesh( void* mesh, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_createSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_createSubMesh( void* mesh );

		/// <summary>
		/// Returns a raw pointer into the mesh's own vertex data rather than a copy.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getSharedVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_getSharedVertexData( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_isEdgeListBuilt", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMeshPtr_isEdgeListBuilt( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_buildEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_buildEdgeList( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_freeEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_freeEdgeList( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_reload", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_reload( void* mesh );

		/// <summary>
		/// The native call writes both corners, so the caller does not need to initialize minimum
		/// or maximum.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getBounds", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_getBounds( void* mesh, out Vec3 minimum, out Vec3 maximum );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_isLodManual", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMeshPtr_isLodManual( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getNumLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreMeshPtr_getNumLodLevels( void* mesh );

		/// <summary>
		/// targetSemantic crosses as its integer value, so the VertexElementSemantic enum must use
		/// the native numbering.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_buildTangentVectors", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_buildTangentVectors( void* mesh, VertexElementSemantic targetSemantic, int sourceTexCoordSet, int index );

		/// <summary>
		/// distances must point to at least distanceCount floats, for example a fixed array of 3
		/// floats with a count of 3. The memory must not move during the call, which a fixed
		/// statement or stackalloc ensures. The reduction enum crosses as its integer value.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_generateLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_generateLodLevels( void* mesh, float* distances, int distanceCount, ProgressiveMeshVertexReductionQuota reductionMethod, float reductionValue );

		/// <summary>
		/// Each call adds one level, pairing a distance with a mesh name that is converted by
		/// default string marshalling.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_createManualLodLevel", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_createManualLodLevel( void* mesh, float distance, string meshName );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_removeLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_removeLodLevels( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMeshPtr_getSkeletonName( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_prepareForShadowVolume", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_prepareForShadowVolume( void* mesh );

		/// <summary>
		/// Returns a raw pointer to the new animation; the same name is the key that
		/// removeAnimation takes.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_createAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_createAnimation( void* mesh, string name, float length );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_removeAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_removeAnimation( void* mesh, string name );

		/// <summary>
		/// Both corners are passed by ref as addresses; radius is supplied separately rather than
		/// worked out from them in this call.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_setBoundsAndRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMeshPtr_setBoundsAndRadius( void* mesh, ref Vec3 minimum, ref Vec3 maximum, float radius );

		/// <summary>
		/// The native integer is read directly as HardwareBuffer.Usage, so the enum values must
		/// match the native usage flags.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getVertexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage OgreMeshPtr_getVertexBufferUsage( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getIndexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage OgreMeshPtr_getIndexBufferUsage( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getNumAnimations", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreMeshPtr_getNumAnimations( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_getAnimation( void* mesh, int index );

		/// <summary>
		/// U1 reads the native one-byte bool instead of a four-byte BOOL.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_hasSkeleton", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMeshPtr_hasSkeleton( void* mesh );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMeshPtr_getSkeleton", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMeshPtr_getSkeleton( void* mesh );
	}
}
