/*
 * Bridges native render target listener callbacks to overridable managed methods. The constructor
 * allocates a GCHandle to the object and passes it, with six static callbacks, to a new native
 * listener. Each callback turns the handle back into the object, looks up the managed render
 * target or viewport for the native pointer, and calls the matching virtual method. Dispose
 * deletes the native listener and then frees the handle; until then the handle keeps the object
 * alive.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	/// <summary>
	/// Abstract class for listening to events affecting render targets.
	/// </summary>
	public class RenderTargetListener
	{
		public unsafe RenderTargetListener()
		{
			// A normal handle keeps this object reachable while native holds its address. It is
			// freed only in Dispose.
			handle = GCHandle.Alloc( this );

			// The static delegate fields are initialized before the first instance is constructed,
			// so they are ready here. The native listener is created here but is not attached to
			// any target.
			native = (Ogre.RenderTargetListener*)Ogre.RenderTargetListener.New( GCHandle.ToIntPtr( handle ),
				preRenderTargetUpdateDelegate, postRenderTargetUpdateDelegate,
				preViewportUpdateDelegate, postViewportUpdateDelegate,
				viewportAddedDelegate, viewportRemovedDelegate );
		}

		public unsafe void Dispose()
		{
			// A null native means Dispose already ran, so repeat calls only suppress finalization.
			if( native != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodInfo.GetCurrentMethod().Name );

				// The native listener is deleted before the handle is freed, so no callback can
				// arrive with a handle that no longer resolves.
				Ogre.RenderTargetListener.Delete( native );
				handle.Free();
				native = null;
			}
			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Uses the indexer, not TryGetValue, so the target pointer must already be registered in
		/// renderTargets; an unknown pointer throws KeyNotFoundException.
		/// </summary>
		static unsafe void preRenderTargetUpdateCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetEvent e;
			e.source = RendererWorld.Instance.renderTargets[ (IntPtr)evt ];
			t.OnPreRenderTargetUpdate( e );
		}
		static unsafe void postRenderTargetUpdateCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetEvent e;
			e.source = RendererWorld.Instance.renderTargets[ (IntPtr)evt ];
			t.OnPostRenderTargetUpdate( e );
		}

		/// <summary>
		/// Same pattern for viewports: the pointer must be present in the viewports map, or the
		/// indexer throws.
		/// </summary>
		static unsafe void preViewportUpdateCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetViewportEvent e;
			e.source = RendererWorld.Instance.viewports[ (IntPtr)evt ];
			t.OnPreViewportUpdate( e );
		}
		static unsafe void postViewportUpdateCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetViewportEvent e;
			e.source = RendererWorld.Instance.viewports[ (IntPtr)evt ];
			t.OnPostViewportUpdate( e );
		}

		static unsafe void viewportAddedCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetViewportEvent e;
			e.source = RendererWorld.Instance.viewports[ (IntPtr)evt ];
			t.OnViewportAdded( e );
		}
		static unsafe void viewportRemovedCallback( IntPtr thisPtr, void* evt )
		{
			GCHandle h = GCHandle.FromIntPtr( thisPtr );
			RenderTargetListener t = (RenderTargetListener)h.Target;
			RenderTargetViewportEvent e;
			e.source = RendererWorld.Instance.viewports[ (IntPtr)evt ];
			t.OnViewportRemoved( e );
		}

		/// <summary>
		/// Empty defaults, so subclasses override only the events they need.
		/// </summary>
		protected virtual void OnPreRenderTargetUpdate( RenderTargetEvent evt ) { }
		protected virtual void OnPostRenderTargetUpdate( RenderTargetEvent evt ) { }
		protected virtual void OnPreViewportUpdate( RenderTargetViewportEvent evt ) { }
		protected virtual void OnPostViewportUpdate( RenderTargetViewportEvent evt ) { }
		protected virtual void OnViewportAdded( RenderTargetViewportEvent evt ) { }
		protected virtual void OnViewportRemoved( RenderTargetViewportEvent evt ) { }

		///////////////////////////////////////////

		internal unsafe Ogre.RenderTargetListener* native;
		GCHandle handle;


		/// <summary>
		/// Static fields keep these delegates rooted for the life of the program, because native
		/// code keeps function pointers made from them.
		/// </summary>
		static unsafe Ogre.RenderTargetListener.renderTargetEventDelegate
			preRenderTargetUpdateDelegate = preRenderTargetUpdateCallback;
		static unsafe Ogre.RenderTargetListener.renderTargetEventDelegate
			postRenderTargetUpdateDelegate = postRenderTargetUpdateCallback;
		static unsafe Ogre.RenderTargetListener.viewportEventDelegate
			preViewportUpdateDelegate = preViewportUpdateCallback;
		static unsafe Ogre.RenderTargetListener.viewportEventDelegate
			postViewportUpdateDelegate = postViewportUpdateCallback;
		static unsafe Ogre.RenderTargetListener.viewportEventDelegate
			viewportAddedDelegate = viewportAddedCallback;
		static unsafe Ogre.RenderTargetListener.viewportEventDelegate
			viewportRemovedDelegate = viewportRemovedCallback;
	}
}
