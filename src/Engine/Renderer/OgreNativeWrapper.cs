/*
 * Checks the native bridge and turns string pointers returned by native code into managed strings.
 * It frees each native buffer through the library's own free function.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal unsafe struct OgreNativeWrapper
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNativeWrapper_CheckNativeBridge", CallingConvention = CallingConvention.Cdecl )]
		public static extern void CheckNativeBridge();

		[DllImport( "OgreMain", EntryPoint = "OgreNativeWrapper_FreeOutString", CallingConvention = CallingConvention.Cdecl )]
		public static extern void FreeOutString( IntPtr pointer );

		public static string GetOutString( IntPtr pointer )
		{
			if( pointer != IntPtr.Zero )
			{
				// Copies the text as UTF-16 before freeing, because the buffer is no longer usable
				// once FreeOutString has run.
				string result = Marshal.PtrToStringUni( pointer );
				FreeOutString( pointer );
				return result;
			}
			return null;
		}
	}
}
