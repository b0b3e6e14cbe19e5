/*
 * Creates and deletes a native dummy movable object, and gets its movable object pointer through a
 * native call rather than reusing the same address. Each pointer from New is meant to be released
 * with Delete.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct DummyMovableObjectInterop {
		[DllImport("OgreMain", EntryPoint = "OgreDummyMovableObject_castToMovableObject", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* castToMovableObject(void* obj);


		[DllImport("OgreMain", EntryPoint = "OgreDummyMovableObject_New", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* New(void* reserved);


		[DllImport("OgreMain", EntryPoint = "OgreDummyMovableObject_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Delete(void* obj);
	}
}
