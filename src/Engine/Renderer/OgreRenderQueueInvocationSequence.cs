/*
 * Appends a named invocation for one render queue group to a native sequence and returns the new
 * invocation's pointer. The sequence pointer comes from
 * OgreRoot.createRenderQueueInvocationSequence.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderQueueInvocationSequence
	{
		[DllImport("OgreMain", EntryPoint = "OgreRenderQueueInvocationSequence_add", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* add( void* _this,
			InternalRenderQueueGroupID renderQueueGroupID,
			string invocationName );
	}
}
