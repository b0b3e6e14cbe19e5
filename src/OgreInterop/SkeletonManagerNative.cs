/*
 * Declares Cdecl bindings into OgreMain for a native skeleton manager: loading or creating a
 * skeleton by name, checking whether a named resource exists, saving a skeleton to a file and
 * removing it. Each takes the manager pointer first, and names pass as UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;

namespace OgreInterop
{
	internal struct SkeletonManagerNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* load( void* manager, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_create", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* create( void* manager, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Success comes back as a one-byte bool. A native message pointer arrives through
		/// exceptionString for the caller to read.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_saveToFile", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool saveToFile( void* manager, void* skeleton, [MarshalAs( UnmanagedType.LPWStr )] string fileName, out IntPtr exceptionString );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void remove( void* manager, void* skeleton );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonManager_resourceExists", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool resourceExists( void* manager, [MarshalAs( UnmanagedType.LPWStr )] string name );
	}
}
