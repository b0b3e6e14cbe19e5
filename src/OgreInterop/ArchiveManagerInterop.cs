/*
 * Hands an archive factory pointer to the native archive manager; unlike the other bindings, no
 * manager pointer is passed.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct ArchiveManagerInterop {
		[DllImport("OgreMain", EntryPoint = "OgreArchiveManager_addArchiveFactory", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addArchiveFactory(void* factory);
	}
}
