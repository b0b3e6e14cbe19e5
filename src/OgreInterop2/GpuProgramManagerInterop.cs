/*
 * Declares native calls that manage high-level GPU programs in the OgreMain library. They unload
 * and remove a program by name, report program names through a callback, and create a program.
 * They also install two callbacks through which native code can fetch compiled shader data from,
 * and store it into, a managed cache. All names cross the boundary as UTF-16 strings.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct GpuProgramManagerInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreHighLevelGpuProgramManager_unload" )]
		public static extern void unload( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreHighLevelGpuProgramManager_remove" )]
		public static extern void remove( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Receives, as a managed string, each program name that native code passes back during the
		/// call.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getProgramsNotEmptyNameAndNotManuallyLoadedDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string programName );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreHighLevelGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded" )]
		public static extern void getProgramsNotEmptyNameAndNotManuallyLoaded( void* self,
			getProgramsNotEmptyNameAndNotManuallyLoadedDelegate callback );

		/// <summary>
		/// The callee writes source as a native pointer. type passes the GpuProgramType value as
		/// its underlying integer, so the enum numbers must match the native ones.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreHighLevelGpuProgramManager_createProgram" )]
		public static extern void* createProgram( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name,
			[MarshalAs( UnmanagedType.LPWStr )] string language, GpuProgramType type, out IntPtr source );

		/// <summary>
		/// The managed side fills data and dataSize through out parameters, handing a binary block
		/// back to native code.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getCompiledShaderProgramFromCacheFromOgreDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string source,
			[MarshalAs( UnmanagedType.LPWStr )] string target,
			[MarshalAs( UnmanagedType.LPWStr )] string preprocessorDefines,
			[MarshalAs( UnmanagedType.LPWStr )] string entryPoint, out IntPtr data, out int dataSize );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void addCompiledShaderProgramToCacheFromOgreDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string source,
			[MarshalAs( UnmanagedType.LPWStr )] string target,
			[MarshalAs( UnmanagedType.LPWStr )] string preprocessorDefines,
			[MarshalAs( UnmanagedType.LPWStr )] string entryPoint, IntPtr data, int dataSize );

		/// <summary>
		/// If native code stores these function pointers for later calls, the caller must keep both
		/// delegates referenced. The marshaller keeps them alive only during this call.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreHighLevelGpuProgramManager_setCallbackDelegates" )]
		public static extern void setCallbackDelegates( void* self,
			getCompiledShaderProgramFromCacheFromOgreDelegate callback1,
			addCompiledShaderProgramToCacheFromOgreDelegate callback2 );
	}
}
