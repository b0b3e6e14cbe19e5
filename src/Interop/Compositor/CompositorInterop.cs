/*
 * Declares native entry points in the wrapper library for a compositor handle: deleting it,
 * reading its name, counting, fetching and creating techniques, loading it and counting the
 * supported techniques. Each call takes the raw native pointer as its first argument and uses the
 * Cdecl convention, so the pointer must stay valid until it is passed to OgreCompositorPtr_Delete.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.Compositor
{
	internal struct CompositorInterop
	{
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreCompositorPtr_Delete( void* compositor );

		/// <summary>
		/// The name comes back as a pointer to native text rather than a managed string, and the
		/// caller has to marshal it.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreCompositorPtr_getName( void* compositor );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_getNumTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreCompositorPtr_getNumTechniques( void* compositor );

		/// <summary>
		/// The index is passed straight through; keep it from 0 up to one less than the count from
		/// getNumTechniques.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_getTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreCompositorPtr_getTechnique( void* compositor, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_createTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreCompositorPtr_createTechnique( void* compositor );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreCompositorPtr_load( void* compositor );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreCompositorPtr_getNumSupportedTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreCompositorPtr_getNumSupportedTechniques( void* compositor );
	}
}
