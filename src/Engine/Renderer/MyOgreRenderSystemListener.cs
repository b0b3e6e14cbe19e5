/*
 * Declares native entry points for a render system listener with two cdecl callbacks: one receives
 * an event name as a UTF-16 string, the other a raw render target pointer. No handle is passed, so
 * the callbacks get no owner context.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct MyOgreRenderSystemListener
	{
		/// <summary>
		/// Both delegates must stay referenced by managed code for as long as the native listener
		/// exists.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderSystemListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( eventOccurredDelegate eventOccurred, renderTargetPreUpdateDelegate renderTargetPreUpdate );

		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderSystemListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void eventOccurredDelegate( [MarshalAs( UnmanagedType.LPWStr )] string eventName );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void renderTargetPreUpdateDelegate( void* renderTarget );
	}
}
