/*
 * Reads and sets whether one native render queue invocation suppresses shadows, passing the flag
 * as a one-byte bool to match the native C++ bool.
 */
using System.Runtime.InteropServices;
using Engine;

namespace OgreInterop2
{
	internal struct RenderQueueInvocationNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreRenderQueueInvocation_getSuppressShadows", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getSuppressShadows( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgreRenderQueueInvocation_setSuppressShadows", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSuppressShadows( void* thisObject, [MarshalAs( UnmanagedType.I1 )]bool value );
	};
}
