/*
 * Declares two Cdecl entry points for a native particle-system renderer, returning its
 * string-interface pointer and its type as a raw IntPtr.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	struct OgreParticleSystemRenderer
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemRenderer_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToStringInterface( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystemRenderer_getType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getType( void* _this );
	}
}
