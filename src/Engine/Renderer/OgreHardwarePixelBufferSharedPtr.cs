/*
 * Imports native calls on a pixel-buffer shared-pointer handle. They cast it to the generic buffer
 * form, reach its render target for a slice, read its current lock, copy its contents out to
 * memory, and delete the handle.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwarePixelBufferSharedPtr
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwarePixelBufferSharedPtr_castToHardwareBuffer")]
		public static unsafe extern void* castToHardwareBuffer(
			void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwarePixelBufferSharedPtr_Delete")]
		public static unsafe extern void Delete( void* _this );
		
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwarePixelBufferSharedPtr_getRenderTarget")]
		public static unsafe extern void* getRenderTarget( void* _this, int slice );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwarePixelBufferSharedPtr_getCurrentLock")]
		public static unsafe extern void* getCurrentLock( void* _this );

		/// <summary>
		/// destination is an untyped native pointer, so its layout and capacity must match what the
		/// native side writes, and nothing on this side checks them.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwarePixelBufferSharedPtr_blitToMemory")]
		public static unsafe extern void blitToMemory( void* _this,
			void* destination );
	}
}
