/*
 * Declares native entry points for an index buffer held through a shared pointer: reading its
 * type, index count and index size, viewing it as a general hardware buffer, and deleting the
 * handle. Every call takes the handle as a raw pointer.
 */
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct HardwareIndexBufferHandle
	{
		/// <summary>
		/// The returned pointer is the view used with calls that expect a general hardware buffer,
		/// not the handle itself.
		/// </summary>
		[DllImport( NativeLibrary.library, EntryPoint = "OgreHardwareIndexBufferSharedPtr_castToHardwareBuffer", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* castToHardwareBuffer( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreHardwareIndexBufferSharedPtr_Delete", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void Delete( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe HardwareIndexBuffer.IndexType getType( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getNumIndexes", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getNumIndexes( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getIndexSize", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getIndexSize( void* thisObject );

	}
}
