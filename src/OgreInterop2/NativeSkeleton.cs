/*
 * Wraps a native skeleton shared pointer: get yields the raw skeleton and Delete frees the wrapper
 * itself, so get must be called before Delete.
 */
using System.Runtime.InteropServices;
using Engine;

namespace OgreInterop2
{
	internal struct NativeSkeleton
	{
		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void Delete( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreSkeletonPtr_get", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* get( void* thisObject );
	}
}
