/*
 * Declares a native render queue listener that reports the start and end of queue group
 * invocations through two cdecl delegates. New takes an opaque handle and both callbacks and
 * returns the native listener, which Delete releases. Both delegate instances must stay referenced
 * until Delete, because the native side keeps only their function pointers.
 */
using System;

namespace OgreInterop
{
	unsafe struct RenderQueueListenerNative
	{
		/// <summary>
		/// invocation arrives as a UTF-16 string that is copied into a managed string;
		/// skipThisInvocation goes back as one byte, so the callback can set it.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer( System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public unsafe delegate void renderQueueStartedDelegate( IntPtr handle, Engine.Renderer.InternalRenderQueueGroupID queueGroupId, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )]string invocation, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]ref bool skipThisInvocation );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "MyOgreRenderQueueListener_New", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public static extern void* New( IntPtr handle, renderQueueStartedDelegate startedCallback, renderQueueEndedDelegate endedCallback );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "MyOgreRenderQueueListener_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public static extern void Delete( void* listener );
		/// <summary>
		/// repeatThisInvocation is passed back by reference as one byte, so a value the callback
		/// sets reaches the native caller.
		/// </summary>
		[System.Runtime.InteropServices.UnmanagedFunctionPointer( System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public unsafe delegate void renderQueueEndedDelegate( IntPtr handle, Engine.Renderer.InternalRenderQueueGroupID queueGroupId, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )]string invocation, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]ref bool repeatThisInvocation );
	}
}
