/*
 * Wraps a native render texture as a RenderTarget. The constructor keeps the typed pointer and
 * passes the cast base pointer to Init. Dispose2 clears the typed pointer and then runs the base
 * cleanup.
 */
namespace Engine.Renderer
{
	/// <summary>
	/// Encapsulates rendering to a texture in a manner so that it can be treated just like a RenderTarget.
	/// </summary>
	public sealed class RenderTexture : RenderTarget
	{
		unsafe Ogre.RenderTexture* native;

		internal unsafe RenderTexture( Ogre.RenderTexture* n )
		{
			native = n;
			Init( (Ogre.RenderTarget*)Ogre.RenderTexture.castToRenderTarget( n ) );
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
	}
}
