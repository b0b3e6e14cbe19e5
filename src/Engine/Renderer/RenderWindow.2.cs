/*
 * Wraps a native on-screen window as a RenderTarget and reacts to window moves and resizes.
 * WindowMovedOrResized first destroys the scene manager's shadow textures and additional MRTs and
 * switches every compositor off. It then passes the new state to native code. Afterwards it either
 * turns compositors back on or, when the device is lost, marks each viewport's compositors dirty.
 */
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine;
using Engine.Utils;
using Engine.FileSystem;
using Engine.Renderer;
using RenderWindowNative = OgreInterop2.RenderWindowNative;
using SceneManagerNative = OgreInterop2.SceneManagerNative;
using RenderTargetInterop = OgreInterop.RenderTargetInterop;

namespace Engine.Renderer
{
	/// <summary>
	/// An RenderTarget that renders to a window on the screen.
	/// </summary>
	public sealed class RenderWindow : RenderTarget
	{
		unsafe RenderWindowNative* nativeRenderWindow;

		internal unsafe RenderWindow( RenderWindowNative* nativeRenderWindow )
		{
			this.nativeRenderWindow = nativeRenderWindow;
			base._Initialize( (RenderTargetInterop*)RenderWindowNative.castToRenderTarget( (void*)nativeRenderWindow ) );
		}

		internal override unsafe void Release()
		{
			if( nativeRenderWindow != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				nativeRenderWindow = null;
			}

			base.Release();
		}

		public void Dispose()
		{
			Release();
		}

		public unsafe void WindowMovedOrResized( bool fullScreen )
		{
			SceneManagerNative.destroyShadowTextures( (void*)SceneManager.nativeSceneManager );
			SceneManagerNative.destroyAdditionalMRTs( (void*)SceneManager.nativeSceneManager );

			// Every compositor on every viewport is switched off before the native call and
			// reconsidered only after it.
			foreach( Viewport viewport in viewports )
			{
				foreach( CompositorInstance compositor in viewport.CompositorInstances )
				{
					compositor.SetRealEnabled( false );
				}
			}

			RenderWindowNative.windowMovedOrResized( (void*)nativeRenderWindow, fullScreen );

			// With a lost device, compositors stay off and each viewport is marked dirty instead.
			if( !RenderSystem.Instance.IsDeviceLost() )
			{
				foreach( Viewport viewport in viewports )
				{
					foreach( CompositorInstance compositor in viewport.CompositorInstances )
					{
						// A compositor comes back on only when both its Enabled flag and
						// ForceEnableCompositors are true. For example, Enabled true with
						// ForceEnableCompositors false leaves it off.
						compositor.SetRealEnabled( compositor.Enabled && RendererWorld.Instance.ForceEnableCompositors );
					}
				}
			}
			else
			{
				foreach( Viewport viewport in viewports )
				{
					viewport.MarkCompositorsDirty();
				}
			}
		}
	}
}
