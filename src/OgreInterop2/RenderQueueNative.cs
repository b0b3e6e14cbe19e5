/*
 * Binds one native call that registers a render queue group, passing the enum by value as its
 * underlying integer.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct RenderQueueNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreRenderQueue_registerQueueGroup", CallingConvention = CallingConvention.Cdecl )]
		public static extern void registerQueueGroup( void* _this, Engine.Renderer.InternalRenderQueueGroupID qid );
	}
}
