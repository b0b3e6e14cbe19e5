/*
 * Exposes the native GPU program manager to managed code as static entry points, each taking the
 * manager pointer first. Names are sent to native code as wide strings. Lists of names come back
 * by callback: native code invokes a managed delegate once per entry instead of returning an
 * array. A lookup by name hands back the program pointer and its status through out parameters.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct GpuProgramManagerNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_unload", CallingConvention = CallingConvention.Cdecl )]//virtual void unload( const Ogre::String& name );
		public static extern unsafe void unload( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_remove", CallingConvention = CallingConvention.Cdecl )]//virtual void remove( const Ogre::String& name );
		public static extern unsafe void remove( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name );

		/// <summary>
		/// The marshaller keeps the delegate alive only for the length of this call, so native code
		/// must invoke it before returning and must not store it.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getSupportedSyntax", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getSupportedSyntax( void* thisObject, getSupportedSyntaxDelegate syntax );
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void getSupportedSyntaxDelegate( [MarshalAs( UnmanagedType.LPWStr )]string syntax );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getProgramsNotEmptyNameAndNotManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getProgramsNotEmptyNameAndNotManuallyLoaded( void* thisObject, getProgramsNotEmptyNameAndNotManuallyLoadedDelegate programName );
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void getProgramsNotEmptyNameAndNotManuallyLoadedDelegate( [MarshalAs( UnmanagedType.LPWStr )]string programName );

		/// <summary>
		/// Three results come back through out parameters rather than a return value, and ref_found
		/// is read as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramManager_getByName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getByName( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name, out void* returnValue, [MarshalAs(UnmanagedType.I1)] out bool ref_found, out IntPtr ref_foundResourceHandle );
	};
}
