/*
 * Binds cdecl OgreMain functions that create index buffers, vertex buffers and vertex declarations
 * through a native hardware buffer manager, plus one that destroys a declaration. Each takes the
 * manager as an untyped pointer and returns or accepts untyped native pointers. The usage and
 * index type enums cross as integers, and useShadowBuffer is sent as a single byte.
 */
using Engine;

namespace OgreInterop
{
	unsafe struct HardwareBufferManagerNative
	{
		/// <summary>
		/// indexCount, vertexSize and vertexCount are plain ints, so sizes above int.MaxValue
		/// cannot be expressed here.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareBufferManager_createIndexBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* createIndexBuffer( void* manager, Engine.Renderer.HardwareIndexBuffer.IndexType indexType, int indexCount, Engine.Renderer.HardwareBuffer.Usage usage, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool useShadowBuffer );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareBufferManager_createVertexBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* createVertexBuffer( void* manager, int vertexSize, int vertexCount, Engine.Renderer.HardwareBuffer.Usage usage, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool useShadowBuffer );
		/// <summary>
		/// A declaration from createVertexDeclaration is released by passing it back, with the same
		/// manager, to destroyVertexDeclaration.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareBufferManager_createVertexDeclaration", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* createVertexDeclaration( void* manager );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwareBufferManager_destroyVertexDeclaration", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void destroyVertexDeclaration( void* manager, void* declaration );
	}
}
