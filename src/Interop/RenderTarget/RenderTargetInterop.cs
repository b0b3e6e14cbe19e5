/*
 * Exposes native calls on a render target handle. They attach and remove viewports for cameras,
 * switch the active and auto-update states, register listeners, read and reset triangle and batch
 * statistics, query the size and copy the rendered image to a file or to caller memory. Values
 * come back through return values or out parameters, and booleans cross as single bytes.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.RenderTarget
{
	internal struct RenderTargetInterop
	{
		/// <summary>
		/// Keep the returned viewport pointer, because removeViewport takes that pointer and not
		/// the camera.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_addViewport", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreRenderTarget_addViewport( void* renderTarget, void* camera );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_removeViewport", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_removeViewport( void* renderTarget, void* viewport );

		/// <summary>
		/// U1 matches a one-byte native bool; the default four-byte marshalling would read past it.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_isActive", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreRenderTarget_isActive( void* renderTarget );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_setActive", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_setActive( void* renderTarget, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_isAutoUpdated", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreRenderTarget_isAutoUpdated( void* renderTarget );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_setAutoUpdated", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_setAutoUpdated( void* renderTarget, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// The same listener pointer later goes to removeListener, so hold on to it while it is
		/// registered.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_addListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_addListener( void* renderTarget, void* listener );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_removeListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_removeListener( void* renderTarget, void* listener );

		/// <summary>
		/// Both counts are written in one call, so they describe the same moment.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_getStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_getStatistics( void* renderTarget, out int triangleCount, out int batchCount );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_resetStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_resetStatistics( void* renderTarget );

		/// <summary>
		/// Width and height arrive together through out parameters, which makes them suitable for
		/// sizing the buffer passed to writeContentsToMemory.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_getWidthAndHeight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_getWidthAndHeight( void* renderTarget, out int width, out int height );

		/// <summary>
		/// fileName is converted with default string marshalling.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_writeContentsToFile", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_writeContentsToFile( void* renderTarget, string fileName );

		/// <summary>
		/// The call writes into buffer without being given a size, so the buffer must already hold
		/// the whole image: an 800 by 600 target at 4 bytes per pixel needs 1,920,000 bytes.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreRenderTarget_writeContentsToMemory", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreRenderTarget_writeContentsToMemory( void* renderTarget, IntPtr buffer );
	}
}
