/*
 * Binds one native call that adds a named invocation for a render queue group to a sequence and
 * returns a raw pointer.
 */
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct RenderQueueInvocationSequenceInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreRenderQueueInvocationSequence_add" )]
		public static extern void* add( void* self, InternalRenderQueueGroupID queueGroupID, string invocationName );
	}
}
