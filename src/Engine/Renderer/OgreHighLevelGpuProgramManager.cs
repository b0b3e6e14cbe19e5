/*
 * Binds the native high-level GPU program manager. Programs are created, unloaded and removed by
 * name through the root pointer, and their names are listed through a callback. Compiled shader
 * bytecode is exchanged with a managed cache through two delegates registered with
 * setCallbackDelegates. Native code calls back into C# through these delegate types, so any
 * delegate handed over must stay referenced from managed code while native code can still call it;
 * otherwise the garbage collector may reclaim it.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHighLevelGpuProgramManager
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHighLevelGpuProgramManager_unload")]
		public static unsafe extern void unload( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHighLevelGpuProgramManager_remove")]
		public static unsafe extern void remove( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string name );


		//C++ -> C#
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void getProgramsNotEmptyNameAndNotManuallyLoadedDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string programName );
		/// <summary>
		/// The callback receives one program name per invocation as a UTF-16 string, and the native
		/// side decides which programs are reported.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHighLevelGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded")]
		public static unsafe extern void getProgramsNotEmptyNameAndNotManuallyLoaded(
			void* root, getProgramsNotEmptyNameAndNotManuallyLoadedDelegate callback );

		/// <summary>
		/// name and language go out as UTF-16 strings and programType selects the program stage.
		/// The result is an opaque native program pointer.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHighLevelGpuProgramManager_createProgram")]
		public static unsafe extern void* createProgram( void* root,
			[MarshalAs( UnmanagedType.LPWStr )] string name,
			[MarshalAs( UnmanagedType.LPWStr )] string language,
			GpuProgramType programType, out IntPtr error );//error string without marshaling

		//C++ -> C#
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void getCompiledShaderProgramFromCacheFromOgreDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string source,
			[MarshalAs( UnmanagedType.LPWStr )] string target,
			[MarshalAs( UnmanagedType.LPWStr )] string preprocessorDefines,
			[MarshalAs( UnmanagedType.LPWStr )] string entryPoint,
			out IntPtr data, out int dataSize );
		/// <summary>
		/// Both cache delegates use the same four strings: source, target, preprocessor defines and
		/// entry point. The getter must assign data and dataSize before it returns, as C# requires
		/// for out parameters. The adder receives the compiled bytes as a pointer plus a length.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void addCompiledShaderProgramToCacheFromOgreDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string source,
			[MarshalAs( UnmanagedType.LPWStr )] string target,
			[MarshalAs( UnmanagedType.LPWStr )] string preprocessorDefines,
			[MarshalAs( UnmanagedType.LPWStr )] string entryPoint,
			IntPtr data, int dataSize );
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHighLevelGpuProgramManager_setCallbackDelegates")]
		public static unsafe extern void setCallbackDelegates( void* root,
			getCompiledShaderProgramFromCacheFromOgreDelegate getCompiledShaderProgramFromCacheFromOgre,
			addCompiledShaderProgramToCacheFromOgreDelegate addCompiledShaderProgramToCacheFromOgre );
	}
}
