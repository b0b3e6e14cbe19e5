/*
 * Creates and deletes a native render-system listener that calls back into managed code through
 * two Cdecl delegates: one receives an event name and one receives a render-target pointer.
 */
using System.Runtime.InteropServices;
using System.Security;
using Engine;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreNative.Misc
{
	unsafe struct RenderSystemListenerNative
	{
		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderSystemListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( eventOccurredDelegate eventOccurredEvent, renderTargetPreUpdateDelegate renderTargetPreUpdateEvent );
		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderSystemListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void eventOccurredDelegate( [MarshalAs( UnmanagedType.LPWStr )] string eventName );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void renderTargetPreUpdateDelegate( void* renderTarget );
	}
}
