#region Using directives
using System;
using System.Reflection;
using Engine.Utils;
using System.Runtime.InteropServices;
using OgreInterop;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Listener class for being notified of when the rendering process enters & exits each
	/// queue group.
	/// </summary>
	/// <remarks>
	/// If you want freedom to control render queue group invocations, or you're
	/// going to be doing you own direct RenderSystem manipulation, then registering one of
	/// these with the render system will give you complete freedom. But, you must:
	/// <ul>
	/// <li>Configure the render system to not render by default, otherwise it will render every
	/// invocation twice</li>
	/// <li>Deal with your own custom render queue group stuff - every object has a caller-determined
	/// render queue attached to it, which will no longer be automatically rendered</li>
	/// </ul>
	/// This class also allows you to listen in on the notifications of other
	/// listeners.
	/// </remarks>
	public class RenderQueueListener : IDisposable
	{
		internal unsafe RenderQueueListenerNative* nativeListener;
		GCHandle gcHandle;

		public unsafe RenderQueueListener()
		{
			gcHandle = GCHandle.Alloc( this );
			nativeListener = (RenderQueueListenerNative*)RenderQueueListenerNative.New( GCHandle.ToIntPtr( gcHandle ), native_renderQueueStarted, native_renderQueueEnded );
		}

		static RenderQueueListenerNative.renderQueueStartedDelegate native_renderQueueStarted = new RenderQueueListenerNative.renderQueueStartedDelegate( native_RenderQueueStarted );
		static RenderQueueListenerNative.renderQueueEndedDelegate native_renderQueueEnded = new RenderQueueListenerNative.renderQueueEndedDelegate( native_RenderQueueEnded );

		static void native_RenderQueueStarted( IntPtr handle, InternalRenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
		{
			GCHandle gcHandle2 = GCHandle.FromIntPtr( handle );
			RenderQueueListener host = (RenderQueueListener)gcHandle2.Target;
			host.OnRenderQueueStarted( queueGroupId, invocation, ref skipThisInvocation );
		}

		static void native_RenderQueueEnded( IntPtr handle, InternalRenderQueueGroupID queueGroupId, string invocation, ref bool repeatThisInvocation )
		{
			GCHandle gcHandle2 = GCHandle.FromIntPtr( handle );
			RenderQueueListener host = (RenderQueueListener)gcHandle2.Target;
			host.OnRenderQueueEnded( queueGroupId, invocation, ref repeatThisInvocation );
		}

		public unsafe void Dispose()
		{
			if( nativeListener != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				RenderQueueListenerNative.Delete( nativeListener );
				gcHandle.Free();
				nativeListener = null;
			}

			GC.SuppressFinalize( this );
		}

		protected virtual void OnRenderQueueStarted( InternalRenderQueueGroupID queueGroupId,
			string invocation, ref bool skipThisInvocation )
		{
		}

		protected virtual void OnRenderQueueEnded( InternalRenderQueueGroupID queueGroupId,
			string invocation, ref bool repeatThisInvocation )
		{
		}
	}
}
