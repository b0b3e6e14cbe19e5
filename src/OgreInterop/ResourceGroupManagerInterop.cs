/*
 * Initialises all resource groups and adds resource locations on a native manager.
 * initialiseAllResourceGroups reports back through an out IntPtr, which the caller interprets.
 */
using System;
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct ResourceGroupManagerInterop {
		[DllImport("OgreMain", EntryPoint = "OgreResourceGroupManager_initialiseAllResourceGroups", CallingConvention = CallingConvention.Cdecl)]
		public static extern void initialiseAllResourceGroups(void* manager, out IntPtr result);


		/// <summary>
		/// Without MarshalAs and with the default CharSet, both strings are sent as narrow ANSI
		/// strings, not as the UTF-16 strings used elsewhere.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreResourceGroupManager_addResourceLocation", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addResourceLocation(void* manager, string name, string locationType, [MarshalAs(UnmanagedType.U1)] bool recursive);
	}
}
