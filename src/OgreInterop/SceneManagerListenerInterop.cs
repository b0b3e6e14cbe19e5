/*
 * Creates a native scene manager listener whose callback receives light and camera pointers and an
 * iteration count. The delegate must stay referenced in managed code until Delete, because the
 * runtime keeps it alive only during the New call.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct SceneManagerListenerInterop {
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManagerListener_New", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* New(shadowTextureCasterPreViewProjDelegate callback);


		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManagerListener_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Delete(void* listener);
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public unsafe delegate void shadowTextureCasterPreViewProjDelegate(void* light, void* camera, int iteration);
	}
}
