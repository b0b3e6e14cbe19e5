/*
 * Declares native mesh-manager calls that load meshes by name, build plane and curved-plane
 * meshes, create empty meshes, save, remove and look up meshes, and report memory statistics. Each
 * function takes the manager's native pointer first and is bound with DllImport to OgreMain using
 * Cdecl. Mesh results come back as untyped pointers, and the calls share no managed state.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct MeshManagerNative
    {
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* load( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createPlane( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, ref Plane plane, float width, float height, int xsegments, int ySegments, [MarshalAs( UnmanagedType.U1 )] bool normals, int numTextureCoordSets, float uTile, float vTile, ref Vec3 upVector );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createCurvedIllusionPlane", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createCurvedIllusionPlane( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, ref Plane plane, float width, float height, float curvature, int xSegments, int ySegments, [MarshalAs( UnmanagedType.U1 )] bool normals, int numTexCoordSet, float uTile, float vTile, ref Vec3 upVector, ref QuaternionData ciPlaneData, int zone );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_createManual", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createManual( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_saveToFile", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool saveToFile( void* _this, void* mesh, [MarshalAs( UnmanagedType.LPWStr )] string name, out IntPtr size );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern void remove( void* _this, void* res );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_resourceExists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool resourceExists( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport( "OgreMain", EntryPoint = "OgreMeshManager_getStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getStatistics( void* _this, out uint currentUsedMemory, out uint peakUsedMemory );
	}
}
