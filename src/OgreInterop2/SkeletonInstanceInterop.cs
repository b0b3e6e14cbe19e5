/*
 * Binds one native call that casts a skeleton-instance pointer to its skeleton base pointer.
 */
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	unsafe struct SkeletonInstanceInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeletonInstance_castToSkeleton" )]
		public static extern void* castToSkeleton( void* self );
	}
}
