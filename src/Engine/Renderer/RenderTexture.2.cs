/*
 * Wraps a native render texture as a RenderTarget. The constructor casts the native pointer to its
 * render-target base for RenderTarget's setup. Release clears the local pointer and then continues
 * in the base class.
 */
using System.Runtime.CompilerServices;
using Engine.MathEx;
using Engine;
using Engine.Utils;
using Engine.FileSystem;
using Engine.Renderer;
using RenderTextureNative = OgreInterop2.RenderTextureNative;
using RenderTargetInterop = OgreInterop.RenderTargetInterop;

namespace Engine.Renderer
{
	/// <summary>
	/// A rendertarget that draws to a stand-alone texture.
	/// </summary>
	public sealed class RenderTexture : RenderTarget
	{
		unsafe RenderTextureNative* nativeRenderTexture;

		internal unsafe RenderTexture( RenderTextureNative* nativeRenderTexture )
		{
			this.nativeRenderTexture = nativeRenderTexture;
			base._Initialize( (RenderTargetInterop*)RenderTextureNative.castToRenderTarget( (void*)nativeRenderTexture ) );
		}

		internal override unsafe void Release()
		{
			if( nativeRenderTexture != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// No native call is made here; release continues in base.Release below.
				nativeRenderTexture = null;
			}

			base.Release();
		}

		internal void AssignNull()
		{
			Release();
		}
	}
}
