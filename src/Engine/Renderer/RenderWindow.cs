/*
 * Wraps a native render window as a RenderTarget and handles moves and resizes.
 * WindowMovedOrResized tears down size-dependent resources and resizes the native window. It then
 * rebuilds compositor resources, or clears the viewports when the device is lost.
 */
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents the window, for when a renderer exists within a desktop windowing environment.
	/// </summary>
	public sealed class RenderWindow : RenderTarget
	{
		unsafe Ogre.RenderWindow* native;

		internal unsafe RenderWindow( Ogre.RenderWindow* n )
		{
			native = n;
			Init( (Ogre.RenderTarget*)Ogre.RenderWindow.castToRenderTarget( n ) );
		}

		internal unsafe override void Dispose2()
		{
			if( native != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()",
						System.Reflection.MethodInfo.GetCurrentMethod().Name );

				native = null;
			}
			base.Dispose2();
		}

		public void Dispose()
		{
			Dispose2();
		}


		/////////////////////////////////////////

		/// <summary>
		/// Call when the window is moved or resized without changing fullscreen state.
		/// </summary>
		public unsafe void WindowMovedOrResized( bool fullScreen, Vec2I windowSize )
		{
			// Shadow textures and additional MRTs are destroyed before the resize, and this method
			// does not recreate them.
			Ogre.SceneManager.destroyShadowTextures( SceneManager.sceneManager );
			Ogre.SceneManager.destroyAdditionalMRTs( SceneManager.sceneManager );

			// Every compositor instance on every attached viewport gets CreateResources(false)
			// before the native resize.
			foreach( Viewport viewport in attachedViewports )
			{
				foreach( CompositorInstance colectionInstance in viewport.CompositorInstances )
					colectionInstance.CreateResources( false );
			}

			Ogre.RenderWindow.windowMovedOrResized( native, fullScreen, windowSize.X, windowSize.Y );

			// After the resize, an instance gets CreateResources(true) only when it is Enabled and
			// ForceEnableCompositors is set. For example, an enabled instance gets false again
			// when the flag is off. On a lost device, the viewports are cleared instead.
			if( !RenderSystem.Instance.IsDeviceLost() )
			{
				foreach( Viewport viewport in attachedViewports )
				{
					foreach( CompositorInstance colectionInstance in viewport.CompositorInstances )
						colectionInstance.CreateResources( colectionInstance.Enabled &&
							RendererWorld.Instance.ForceEnableCompositors );
				}
			}
			else
			{
				foreach( Viewport viewport in attachedViewports )
					viewport.Clear();
			}
		}
	}
}
