/*
 * Declares native entry points for a render target listener that takes six cdecl callbacks: before
 * and after a render target update, before and after a viewport update, and viewport added and
 * removed. Every callback gets the handle passed to New and a raw pointer to the render target or
 * viewport involved.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct MyOgreRenderTargetListener
	{
		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderTargetListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( IntPtr handle, renderTargetEventDelegate preRenderTargetUpdate, renderTargetEventDelegate postRenderTargetUpdate, viewportEventDelegate preViewportUpdate, viewportEventDelegate postViewportUpdate, viewportEventDelegate viewportAdded, viewportEventDelegate viewportRemoved );

		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderTargetListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void renderTargetEventDelegate( IntPtr handle, void* source );

		/// <summary>
		/// Has the same signature as renderTargetEventDelegate; the separate type only marks which
		/// kind of source pointer is passed.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void viewportEventDelegate( IntPtr handle, void* source );
	}
}
