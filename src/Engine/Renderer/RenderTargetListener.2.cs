/*
 * Lets managed subclasses receive native render-target and viewport notifications by overriding
 * six virtual methods. Each listener keeps itself alive with a GCHandle and passes the handle's
 * pointer to native code as user data, along with six static callback delegates. When a callback
 * fires, it turns the handle back into the listener and looks up the managed RenderTarget or
 * Viewport for the native pointer in RendererWorld's maps. It then calls the matching override.
 * Dispose deletes the native listener and then frees the handle.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine;
using Engine.Utils;
using RenderTargetListenerNative = OgreInterop2.RenderTargetListenerNative;

namespace Engine.Renderer
{
	public struct RenderTargetEvent
	{
		/// <summary>
		/// Internal so the listener callbacks can fill it; users read it through Source.
		/// </summary>
		internal RenderTarget renderTarget;

		public RenderTarget Source
		{
			get { return renderTarget; }
		}
	}

	public class RenderTargetListener
	{
		internal unsafe RenderTargetListenerNative* nativeListener;
		/// <summary>
		/// Roots this object so native code can always resolve it; the listener is not collected
		/// until Dispose frees the handle.
		/// </summary>
		GCHandle gcHandle;

		public unsafe RenderTargetListener()
		{
			gcHandle = GCHandle.Alloc( this );
			// The delegates are passed in this order: render-target pre and post update, viewport
			// pre and post update, then viewport added and removed.
			nativeListener = (RenderTargetListenerNative*)RenderTargetListenerNative.New(
				GCHandle.ToIntPtr( gcHandle ), OnRenderTargetEvent_1,
				OnRenderTargetEvent_2, OnViewportEvent_1, OnViewportEvent_2, OnViewportEvent_3, OnViewportEvent_4 );
		}

		/// <summary>
		/// Static delegate fields are shared by all listeners and live as long as the program, so
		/// native code never calls a collected delegate. The handle pointer passed back tells them
		/// which listener to call.
		/// </summary>
		static unsafe RenderTargetListenerNative.renderTargetEventDelegate OnRenderTargetEvent_1 = new RenderTargetListenerNative.renderTargetEventDelegate( OnPreRenderTargetUpdate );
		static unsafe RenderTargetListenerNative.renderTargetEventDelegate OnRenderTargetEvent_2 = new RenderTargetListenerNative.renderTargetEventDelegate( OnPostRenderTargetUpdate );
		static unsafe RenderTargetListenerNative.viewportEventDelegate OnViewportEvent_1 = new RenderTargetListenerNative.viewportEventDelegate( OnPreViewportUpdate );
		static unsafe RenderTargetListenerNative.viewportEventDelegate OnViewportEvent_2 = new RenderTargetListenerNative.viewportEventDelegate( OnPostViewportUpdate );
		static unsafe RenderTargetListenerNative.viewportEventDelegate OnViewportEvent_3 = new RenderTargetListenerNative.viewportEventDelegate( OnViewportAdded );
		static unsafe RenderTargetListenerNative.viewportEventDelegate OnViewportEvent_4 = new RenderTargetListenerNative.viewportEventDelegate( OnViewportRemoved );

		public unsafe void Dispose()
		{
			// The null check makes repeated Dispose calls harmless.
			if( nativeListener != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The native listener is deleted before the handle is freed, so no callback can
				// arrive carrying a handle that no longer resolves.
				RenderTargetListenerNative.Delete( (void*)nativeListener );
				gcHandle.Free();
				nativeListener = null;
			}
			GC.SuppressFinalize( this );
		}

		static unsafe void OnPreRenderTargetUpdate( IntPtr nativeData, void* renderTarget )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetEvent evt;
			evt = new RenderTargetEvent();
			// Indexing the map assumes every native render target reported here already has a
			// managed wrapper registered.
			evt.renderTarget = RendererWorld.Instance.renderTargetByNativePointer[ (IntPtr)renderTarget ];
			listener.OnPreRenderTargetUpdate( evt );
		}

		static unsafe void OnPostRenderTargetUpdate( IntPtr nativeData, void* renderTarget )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetEvent evt;
			evt = new RenderTargetEvent();
			evt.renderTarget = RendererWorld.Instance.renderTargetByNativePointer[ (IntPtr)renderTarget ];
			listener.OnPostRenderTargetUpdate( evt );
		}

		static unsafe void OnPreViewportUpdate( IntPtr nativeData, void* viewport )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetViewportEvent evt;
			evt = new RenderTargetViewportEvent();
			// Viewport callbacks likewise index the viewport map directly; even OnViewportAdded
			// needs the new viewport to be in the map already when native code reports it.
			evt.viewport = RendererWorld.Instance.viewportByNativePointer[ (IntPtr)viewport ];
			listener.OnPreViewportUpdate( evt );
		}

		static unsafe void OnPostViewportUpdate( IntPtr nativeData, void* viewport )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetViewportEvent evt;
			evt = new RenderTargetViewportEvent();
			evt.viewport = RendererWorld.Instance.viewportByNativePointer[ (IntPtr)viewport ];
			listener.OnPostViewportUpdate( evt );
		}

		static unsafe void OnViewportAdded( IntPtr nativeData, void* viewport )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetViewportEvent evt;
			evt = new RenderTargetViewportEvent();
			evt.viewport = RendererWorld.Instance.viewportByNativePointer[ (IntPtr)viewport ];
			listener.OnViewportAdded( evt );
		}

		static unsafe void OnViewportRemoved( IntPtr nativeData, void* viewport )
		{
			GCHandle handle = GCHandle.FromIntPtr( nativeData );
			RenderTargetListener listener = (RenderTargetListener)handle.Target;
			RenderTargetViewportEvent evt;
			evt = new RenderTargetViewportEvent();
			evt.viewport = RendererWorld.Instance.viewportByNativePointer[ (IntPtr)viewport ];
			listener.OnViewportRemoved( evt );
		}

		////////////////////////////////////////////////////////////

		protected virtual void OnPreRenderTargetUpdate( RenderTargetEvent evt ) { }
		protected virtual void OnPostRenderTargetUpdate( RenderTargetEvent evt ) { }
		protected virtual void OnPreViewportUpdate( RenderTargetViewportEvent evt ) { }
		protected virtual void OnPostViewportUpdate( RenderTargetViewportEvent evt ) { }
		protected virtual void OnViewportAdded( RenderTargetViewportEvent evt ) { }
		protected virtual void OnViewportRemoved( RenderTargetViewportEvent evt ) { }
	}
}
