/*
 * Binds cdecl OgreMain functions for a native vertex buffer handle: a cast to a general hardware
 * buffer, release, and the vertex count and vertex size, both as ints.
 */
using Engine;

namespace OgreInterop
{
	unsafe struct HardwareVertexBufferPtrNative
	{
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareVertexBufferSharedPtr_castToHardwareBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* castToHardwareBuffer( void* buffer );
		/// <summary>
		/// Releases the handle; call it once per handle and only after every other call on that
		/// handle is done.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareVertexBufferSharedPtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* buffer );
		/// <summary>
		/// Multiplying getNumVertices by getVertexSize gives the data size in the units vertexSize
		/// uses; for example, 100 vertices of size 32 give 3200.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareVertexBufferSharedPtr_getNumVertices", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getNumVertices( void* buffer );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareVertexBufferSharedPtr_getVertexSize", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getVertexSize( void* buffer );
	}
}
