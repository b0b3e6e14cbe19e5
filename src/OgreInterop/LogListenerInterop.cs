/*
 * Creates a native log listener that calls back into managed code with a message string, its level
 * and a one-byte maskDebug flag.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct LogListenerInterop {
		/// <summary>
		/// The runtime keeps the delegate alive only during this call, so hold a managed reference
		/// to it from New until Delete.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreLogListener_New", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* New(messageLoggedDelegate callback);


		[DllImport("OgreMain", EntryPoint = "MyOgreLogListener_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Delete(void* listener);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void messageLoggedDelegate([MarshalAs(UnmanagedType.LPWStr)] string message, LogMessageLevel lml, [MarshalAs(UnmanagedType.U1)] bool maskDebug);
	}
}
