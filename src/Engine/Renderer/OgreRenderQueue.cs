/*
 * Registers a queue group with the native render queue, taking a root pointer rather than _this
 * and passing the group ID as its enum value.
 */
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Ogre.RenderQueue Wrapper.
	/// </summary>
	unsafe struct OgreRenderQueue
	{
		[DllImport( "OgreMain", EntryPoint = "OgreRenderQueue_registerQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public static extern void registerQueueGroup( void* root, InternalRenderQueueGroupID groupID );
	}
}
