/*
 * Declares cdecl P/Invoke entry points into OgreNativeWrapper.dll. Several return opaque void*
 * pointers that can be handed back to saveToFile and remove, so the struct holds no state of its
 * own.
 */
using System.Runtime.InteropServices;

namespace App.Meshing
{
	internal unsafe struct MeshManagerNative
	{
		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMeshManager_load( string p0 );

		/// <summary>
		/// The plane and vector are passed by ref, so the native side receives their addresses. The
		/// bool p6 is marshalled as a single byte.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMeshManager_createPlane( string p0, ref Engine.MathEx.Plane p1, float p2, float p3, int p4, int p5, [MarshalAs( UnmanagedType.U1 )] bool p6, int p7, float p8, float p9, ref Engine.MathEx.Vec3 p10 );

		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMeshManager_createManual( string p0 );

		/// <summary>
		/// Returns a one-byte bool and fills p2, through out, with a pointer-sized value.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool OgreMeshManager_saveToFile( void* p0, string p1, out nint p2 );

		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMeshManager_remove( void* p0 );

		[DllImport( "OgreNativeWrapper.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool OgreMeshManager_resourceExists( string p0 );
	}
}
