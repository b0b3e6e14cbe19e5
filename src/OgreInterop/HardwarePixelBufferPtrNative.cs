/*
 * Declares cdecl OgreMain entry points on a native pixel buffer handle. They cast the handle to a
 * general hardware buffer, release it, fetch a render target for a slice, read its current lock
 * and copy its contents to memory. Every function takes the handle as an untyped pointer, and no
 * state is kept here.
 */
using Engine;

namespace OgreInterop
{
	unsafe struct HardwarePixelBufferPtrNative
	{
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwarePixelBufferSharedPtr_castToHardwareBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* castToHardwareBuffer( void* buffer );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwarePixelBufferSharedPtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* buffer );
		/// <summary>
		/// slice is a plain int passed unchecked; the result is an opaque native pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwarePixelBufferSharedPtr_getRenderTarget", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* getRenderTarget( void* buffer, int slice );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwarePixelBufferSharedPtr_getCurrentLock", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* getCurrentLock( void* buffer );
		/// <summary>
		/// destination is untyped, so the caller must supply memory that the native side can write
		/// into.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreHardwarePixelBufferSharedPtr_blitToMemory", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void blitToMemory( void* buffer, void* destination );
	}
}
