/*
 * Imports native calls on a vertex-buffer shared-pointer handle: casting it to the generic buffer
 * form, deleting it, and reading its vertex count and per-vertex size.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwareVertexBufferSharedPtr
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareVertexBufferSharedPtr_castToHardwareBuffer")]
		public static unsafe extern void* castToHardwareBuffer(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareVertexBufferSharedPtr_Delete")]
		public static unsafe extern void Delete( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareVertexBufferSharedPtr_getNumVertices")]
		public static unsafe extern int getNumVertices( void* _this );

		/// <summary>
		/// Bytes per vertex. Multiplied by getNumVertices it gives the data size; for example, 4
		/// vertices of 24 bytes come to 96 bytes.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareVertexBufferSharedPtr_getVertexSize")]
		public static unsafe extern int getVertexSize( void* _this );
	}
}
