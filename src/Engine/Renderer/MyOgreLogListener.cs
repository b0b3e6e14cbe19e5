/*
 * Declares native entry points that create and delete a log listener. The listener reports each
 * logged message through one cdecl callback carrying the text as UTF-16, a message level and a
 * one-byte maskDebug flag. Unlike the other listeners, New takes no handle.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct MyOgreLogListener
	{
		[DllImport( "OgreMain", EntryPoint = "MyOgreLogListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( messageLoggedDelegate messageLogged );

		[DllImport( "OgreMain", EntryPoint = "MyOgreLogListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void messageLoggedDelegate( [MarshalAs( UnmanagedType.LPWStr )] string message, OgreLogMessageLevel lml, [MarshalAs( UnmanagedType.U1 )] bool maskDebug );
	}
}
