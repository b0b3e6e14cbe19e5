/*
 * Declares native entry points for reading and writing named string parameters on a native object:
 * a parameter count, the name at an index, and getting and setting a value by name.
 */
using System;
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct StringInterface
	{
		[DllImport( NativeLibrary.library, EntryPoint = "OgreStringInterface_getParameterCount", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getParameterCount( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreStringInterface_getParameterName", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe IntPtr getParameterName( void* thisObject, int index );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreStringInterface_getParameter", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe IntPtr getParameter( void* thisObject, string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreStringInterface_setParameter", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool setParameter( void* thisObject, string name,
			[MarshalAs( UnmanagedType.LPWStr )] string value );
	}
}
