/*
 * Binds two OgreMain functions on a native render window pointer: one returns a pointer for
 * render-target calls, the other takes a one-byte bool.
 */
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct RenderWindowNative
	{
		[DllImport("OgreMain", EntryPoint="OgreRenderWindow_castToRenderTarget", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void* castToRenderTarget( void* A );
		[DllImport("OgreMain", EntryPoint="OgreRenderWindow_windowMovedOrResized", CallingConvention=CallingConvention.Cdecl)]
		public static extern unsafe void windowMovedOrResized( void* A, [MarshalAs(UnmanagedType.U1)] bool a );
	}
}
