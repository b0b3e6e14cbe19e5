/*
 * Drives the native compositor manager. Compositors are created or looked up by name, then added
 * to, switched on or off in, or removed from a viewport's chain, each call keyed by a viewport
 * pointer and a name. Names cross as null-terminated UTF-16 strings (LPWStr). getCompositors
 * reports names back through a callback rather than returning a list.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct CompositorManagerInterop {
		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_create", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* create(void* manager, [MarshalAs(UnmanagedType.LPWStr)] string name);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_getByName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getByName(void* manager, [MarshalAs(UnmanagedType.LPWStr)] string name);


		/// <summary>
		/// addPosition is passed through as a plain int, and the added compositor comes back as a
		/// raw pointer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_addCompositor", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* addCompositor(void* manager, void* viewport, [MarshalAs(UnmanagedType.LPWStr)] string compositor, int addPosition);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_setCompositorEnabled", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setCompositorEnabled(void* manager, void* viewport, [MarshalAs(UnmanagedType.LPWStr)] string compositor, [MarshalAs(UnmanagedType.U1)] bool value);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_removeCompositor", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeCompositor(void* manager, void* viewport, [MarshalAs(UnmanagedType.LPWStr)] string compositor);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_removeCompositorChain", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeCompositorChain(void* manager, void* viewport);


		/// <summary>
		/// The marshaler keeps the delegate alive only for the length of this call, so any native
		/// use of it after the call returns needs the caller to keep a managed reference.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreCompositorManager_getCompositors", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getCompositors(void* manager, getCompositorsDelegate callback);
		/// <summary>
		/// Each name arrives as a UTF-16 pointer, which the marshaler turns into a new managed
		/// string on every invocation.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void getCompositorsDelegate([MarshalAs(UnmanagedType.LPWStr)] string compositorName);
	}
}
