/*
 * Binds manager-level GPU program calls in OgreMain. These calls are keyed by the root pointer
 * rather than by a program pointer. They cover unloading and removing programs by name, listing
 * supported syntaxes and qualifying program names through callbacks, and looking a program up by
 * name.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreGpuProgramManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_unload", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			unload( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			remove( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Native code calls this with each string as UTF-16. The enumerating call keeps the
		/// delegate alive only until it returns.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void
			getSupportedSyntaxDelegate( [MarshalAs( UnmanagedType.LPWStr )] string syntax );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getSupportedSyntax", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getSupportedSyntax( void* root, getSupportedSyntaxDelegate callback );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void
			getProgramsNotEmptyNameAndNotManuallyLoadedDelegate( [MarshalAs( UnmanagedType.LPWStr )] string programName );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getProgramsNotEmptyNameAndNotManuallyLoaded( void* root, getProgramsNotEmptyNameAndNotManuallyLoadedDelegate callback );

		/// <summary>
		/// Gives three results: the program pointer, a one-byte flag for high-level programs, and a
		/// raw error pointer that the caller reads itself.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getByName", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getByName( void* root, [MarshalAs( UnmanagedType.LPWStr )] string name, out void* gpuProgramPtr, [MarshalAs( UnmanagedType.U1 )] out bool highLevelProgram, out IntPtr error );
	}
}
