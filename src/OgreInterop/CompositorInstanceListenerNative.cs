/*
 * Binds native create and delete functions for a compositor listener object that calls back into
 * managed code through three cdecl delegates. New takes an opaque handle plus the three callbacks
 * and returns the native listener pointer, which Delete later releases. The delegate instances
 * passed to New must stay referenced until Delete runs, because the native side holds only their
 * function pointers and a collected delegate leaves it calling freed code.
 */
using System;
using Engine;

namespace OgreInterop
{
	unsafe struct CompositorInstanceListenerNative
	{
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "MyOgreCompositorInstanceListener_New", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* New( IntPtr handle, notifyMaterialSetupDelegate setupCallback, notifyMaterialRenderDelegate renderCallback, notifyOnBeforeCreateTextureDelegate beforeCreateTextureCallback );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "MyOgreCompositorInstanceListener_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* listener );
		/// <summary>
		/// skipPass is passed by reference as one byte, so a value the callback assigns is written
		/// back to the native caller.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer( System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public unsafe delegate void notifyMaterialRenderDelegate( IntPtr handle, UInt32 pass_id, void* materialPtr, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] ref bool skipPass );
		[System.Runtime.InteropServices.UnmanagedFunctionPointer( System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public unsafe delegate void notifyMaterialSetupDelegate( IntPtr handle, UInt32 pass_id, void* materialPtr );
		/// <summary>
		/// width and height arrive by reference, so the callback can overwrite the values the
		/// native side passed in.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer( System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public unsafe delegate void notifyOnBeforeCreateTextureDelegate( IntPtr handle, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )] string definitionName, ref int width, ref int height );
	}
}
