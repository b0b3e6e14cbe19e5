/*
 * Adds a native listener to the default log, or removes one, through the root. Removal needs the
 * same listener pointer that was added.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreLogManager
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLogManager_getDefaultLog_addListener")]
		public static unsafe extern void getDefaultLog_addListener( void* root,
			void* listener );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLogManager_getDefaultLog_removeListener")]
		public static unsafe extern void getDefaultLog_removeListener( void* root,
			void* listener );
	}
}
