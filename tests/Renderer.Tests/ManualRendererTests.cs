using System;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	[Collection( "Renderer" )]
	public class ManualRendererTests
	{
		//the first commit's BeginRender, RenderVertexBuffer and EndRender only assert; the start makes the
		//renderer and its buffers, and the shutdown frees them
		[Fact]
		public void TheStartMakesTheManualRendererAndTheShutdownFreesIt()
		{
			using( Form form = new Form() )
			{
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				try
				{
					Assert.NotNull( ManualRenderer.Instance );
				}
				finally
				{
					RendererWorld.Shutdown();
				}
				Assert.Null( ManualRenderer.Instance );
			}
		}
	}
}
