/*
 * Declares native entry points for a render queue listener with start and end callbacks for each
 * queue group invocation. Both callbacks receive the handle given to New, the group id and the
 * invocation name as UTF-16. The by-reference one-byte flags let the start callback request
 * skipping the invocation and the end callback request repeating it.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct MyOgreRenderQueueListener
	{
		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderQueueListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( IntPtr handle, renderQueueStartedDelegate renderQueueStarted, renderQueueEndedDelegate renderQueueEnded );

		[DllImport( "OgreMain", EntryPoint = "MyOgreRenderQueueListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void renderQueueStartedDelegate( IntPtr handle, InternalRenderQueueGroupID queueGroupId, [MarshalAs( UnmanagedType.LPWStr )] string invocation, [MarshalAs( UnmanagedType.U1 )] ref bool skipThisInvocation );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void renderQueueEndedDelegate( IntPtr handle, InternalRenderQueueGroupID queueGroupId, [MarshalAs( UnmanagedType.LPWStr )] string invocation, [MarshalAs( UnmanagedType.U1 )] ref bool repeatThisInvocation );
	}
}
