/*
 * Imports native calls on an index-buffer shared-pointer handle: reading its type, index count and
 * per-index size, casting it to the generic buffer form, and deleting it. After Delete the handle
 * must not be passed again.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwareIndexBufferSharedPtr
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareIndexBufferSharedPtr_castToHardwareBuffer")]
		public static unsafe extern void* castToHardwareBuffer(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareIndexBufferSharedPtr_Delete")]
		public static unsafe extern void Delete( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareIndexBufferSharedPtr_getType")]
		public static unsafe extern HardwareIndexBuffer.IndexType getType(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareIndexBufferSharedPtr_getNumIndexes")]
		public static unsafe extern int getNumIndexes( void* _this );

		/// <summary>
		/// Bytes per index for the handle's type. Multiplied by getNumIndexes it gives the data
		/// size; for example, 300 indices of 2 bytes occupy 600 bytes.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareIndexBufferSharedPtr_getIndexSize")]
		public static unsafe extern int getIndexSize( void* _this );
	}
}
