/*
 * Attaches and detaches listener pointers on a native compositor instance and fetches its
 * technique pointer. removeListener identifies the listener only by pointer, so it takes the same
 * pointer given to addListener.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct CompositorInstanceInterop {
		[DllImport("OgreMain", EntryPoint = "OgreCompositorInstance_addListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addListener(void* instance, void* listener);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorInstance_removeListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeListener(void* instance, void* listener);


		[DllImport("OgreMain", EntryPoint = "OgreCompositorInstance_getTechnique", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getTechnique(void* instance);
	}
}
