/*
 * Wraps the native buffer manager's factory calls, and each call goes through the root pointer.
 * Index and vertex buffers are created from a size, a usage and a shadow-buffer choice, while
 * vertex declarations are created and later destroyed through the same root.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwareBufferManager
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBufferManager_createIndexBuffer")]
		public static unsafe extern void* createIndexBuffer( void* root,
			HardwareIndexBuffer.IndexType indexType, int numIndexes,
			HardwareBuffer.Usage usage,
			[MarshalAs( UnmanagedType.U1 )] bool useShadowBuffer );

		/// <summary>
		/// vertexSize is the number of bytes per vertex, so 100 vertices of 32 bytes ask for a
		/// 3200-byte buffer.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBufferManager_createVertexBuffer")]
		public static unsafe extern void* createVertexBuffer( void* root,
			int vertexSize, int numVerts, HardwareBuffer.Usage usage,
			[MarshalAs( UnmanagedType.U1 )] bool useShadowBuffer );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBufferManager_createVertexDeclaration")]
		public static unsafe extern void* createVertexDeclaration( void* root );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareBufferManager_destroyVertexDeclaration")]
		public static unsafe extern void destroyVertexDeclaration( void* root,
			void* declaration );
	}
}
