/*
 * Declares the native OgreMain exports that managed code calls to inspect and edit a mesh through
 * a raw handle. They cover sub-meshes and their names, shared vertex data, edge lists,
 * level-of-detail setup, bounds, tangent generation, the skeleton link, animations, poses and bone
 * assignments. Each extern uses the Cdecl convention and takes the mesh pointer first. Names go in
 * as UTF-16 strings and come back as raw IntPtr values, and extra results come back through out
 * parameters. Delete releases the mesh handle itself.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop
{
	internal struct MeshPtrNative
	{
		/// <summary>
		/// Releases the native mesh handle. After this call the pointer must not be passed to any
		/// other function here.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* mesh );

		/// <summary>
		/// LPWStr passes the managed string as a null-terminated UTF-16 buffer that is only valid
		/// for the duration of the call. The native side must copy the text if it keeps it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_setSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSkeletonName( void* mesh, [MarshalAs( UnmanagedType.LPWStr )] string skeletonName );

		/// <summary>
		/// Returned as IntPtr, so the marshaler neither converts nor frees the native string.
		/// Reading it is left to the caller, and so is the index, which the native side receives
		/// unchecked from this layer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSubMeshName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getSubMeshName( void* mesh, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_nameSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void nameSubMesh( void* mesh, [MarshalAs( UnmanagedType.LPWStr )] string name, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getLodLevel_getUserValue", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getLodLevel_getUserValue( void* mesh, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getLodLevel_manualName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getLodLevel_manualName( void* mesh, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumSubMeshes", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumSubMeshes( void* mesh );

		/// <summary>
		/// Returns a bare native address for the sub-mesh at index. The returned pointer is not
		/// tracked on the managed side, so it is only meaningful while the owning mesh is alive.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getSubMesh( void* mesh, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createSubMesh", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createSubMesh( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSharedVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getSharedVertexData( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_setSharedVertexData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSharedVertexData( void* mesh, void* vertexData );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_isEdgeListBuilt", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isEdgeListBuilt( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_buildEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void buildEdgeList( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_freeEdgeList", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void freeEdgeList( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getEdgeListData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getEdgeListData( void* mesh );

		/// <summary>
		/// Success comes back as a one-byte bool. Any message the native side reports arrives as a
		/// raw string pointer in error, left for the caller to read.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_reload", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool reload( void* mesh, out IntPtr error );

		/// <summary>
		/// The out parameters pass the addresses of the caller's Vec3 structs, so the native side
		/// writes the corners straight into them. This relies on Vec3's field layout matching what
		/// the native function writes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getBounds", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getBounds( void* mesh, out Vec3 min, out Vec3 max );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getBoundingSphereRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getBoundingSphereRadius( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_isLodManual", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool isLodManual( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumLodLevels( void* mesh );

		/// <summary>
		/// The three flags each cross as a single byte via U1. targetSemantic picks where the
		/// tangents are stored, while sourceTexCoordSet and index choose the inputs, as passed
		/// through unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_buildTangentVectors", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void buildTangentVectors( void* mesh, VertexElementSemantic targetSemantic, int sourceTexCoordSet, int index, [MarshalAs( UnmanagedType.U1 )] bool splitMirrored, [MarshalAs( UnmanagedType.U1 )] bool splitRotated, [MarshalAs( UnmanagedType.U1 )] bool storeParityInW );

		/// <summary>
		/// distanceValues is a raw pointer, so the caller must pin the float array, for example
		/// with fixed, for the whole call and pass its length as distanceValueCount. For instance,
		/// three distances give a pointer to the first element and a count of 3. The native side
		/// reads exactly that many values.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_generateLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void generateLodLevels( void* mesh, float* distanceValues, int distanceValueCount, ProgressiveMeshVertexReductionQuota reductionMethod, float reductionValue );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createManualLodLevel", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void createManualLodLevel( void* mesh, float fromDepth, [MarshalAs( UnmanagedType.LPWStr )] string meshName );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_removeLodLevels", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeLodLevels( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSkeletonName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getSkeletonName( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_prepareForShadowVolume", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void prepareForShadowVolume( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createAnimation( void* mesh, [MarshalAs( UnmanagedType.LPWStr )] string name, float length );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_removeAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeAnimation( void* mesh, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// The target and the pose index in getPose are ushort, so values above 65535 cannot be
		/// expressed. getPoseCount returns a uint, and callers narrow it when iterating.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_createPose", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createPose( void* mesh, ushort target, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getPoseCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe uint getPoseCount( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getPose", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getPose( void* mesh, ushort index );

		/// <summary>
		/// The bounds go in by ref, which passes pointers to the caller's Vec3 values. They are
		/// sent together with the radius in a single call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_setBoundsAndRadius", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setBoundsAndRadius( void* mesh, ref Vec3 min, ref Vec3 max, float radius );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getVertexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage getVertexBufferUsage( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getIndexBufferUsage", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe HardwareBuffer.Usage getIndexBufferUsage( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getNumAnimations", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumAnimations( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getAnimation", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getAnimation( void* mesh, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_hasSkeleton", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool hasSkeleton( void* mesh );

		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_clearData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void clearData( void* mesh );

		/// <summary>
		/// Returns the start of a native bone-assignment container in mapBegin and its element
		/// count in mapSize. The caller reads mapSize entries from that address and must not keep
		/// the pointer past changes to the mesh.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreMeshPtr_getSharedDataBoneAssignments", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getSharedDataBoneAssignments( void* mesh, out IntPtr mapBegin, out int mapSize );
	}
}
