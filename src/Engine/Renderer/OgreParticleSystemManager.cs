/*
 * Wraps the native particle-system manager's template functions: lookup by name, removal, parsing
 * a script held in a byte buffer, and enumeration through a callback. removeTemplate and
 * parseScript also hand back an error pointer through an out IntPtr for the caller to inspect.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	struct OgreParticleSystemManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_getTemplate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getTemplate( void* root, [MarshalAs( UnmanagedType.LPWStr )]string name );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_removeTemplate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeTemplate( void* root, [MarshalAs( UnmanagedType.LPWStr )]string name,
			[MarshalAs( UnmanagedType.I1 )]bool deleteTemplate, out IntPtr error );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_parseScript", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool parseScript( void* root, [MarshalAs( UnmanagedType.LPWStr )]string fileName,
			byte* buffer, int bufferSize, out IntPtr error );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getTemplatesDelegete( IntPtr template );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemManager_getTemplates", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getTemplates( void* root, getTemplatesDelegete callback );
	}
}
