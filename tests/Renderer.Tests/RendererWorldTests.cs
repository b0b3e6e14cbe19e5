/*
 * Tests the renderer's life cycle on a hidden Windows form. TestRenderer.Start is given the form,
 * a window size and a timer, and the test renders frames and then shuts down, after which the
 * static instances are null again. One test drives the frame times through the timer's time field
 * and checks that the per-frame statistics name the viewport's camera. The other checks that a
 * start which fails leaves neither RendererWorld nor RenderSystem running. Both tests then start
 * once more and shut down, which shows that a shutdown or a failed start leaves the renderer able
 * to start again.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	/// <summary>
	/// xUnit runs the tests of one collection one after another, so tests never share the static
	/// renderer and scene instances at the same time.
	/// </summary>
	[Collection( "Renderer" )]
	public class RendererWorldTests
	{
		[Fact]
		public void StartsRendersFramesOnAHiddenFormAndShutsDown()
		{
			using( Form form = new Form() )
			{
				TestRenderer.Timer timer = new TestRenderer.Timer();
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), timer ) );
				try
				{
					RendererWorld world = RendererWorld.Instance;
					Assert.NotNull( world );
					Assert.NotNull( SceneManager.Instance );

					Camera camera = SceneManager.Instance.CreateCamera( "TestCamera" );
					Viewport viewport = world.RenderWindow.AddViewport( camera );
					Assert.Same( world.RenderWindow, viewport.ParentRenderTarget );

					// Two frames at times 1 and 1.5 give a current time of 1.5, a previous time of
					// 1 and a step of 1.5 - 1 = 0.5.
					timer.time = 1;
					Assert.True( world.RenderFrame() );
					timer.time = 1.5f;
					Assert.True( world.RenderFrame() );

					Assert.Equal( 1.5f, world.FrameRenderTime );
					Assert.Equal( 1f, world.PreviousFrameRenderTime );
					Assert.Equal( 0.5f, world.FrameRenderTimeStep );

					//the frame went through the window's viewport and its camera
					int triangles, batches, lights;
					IList<RenderStatisticsInfo.CameraInfo> cameras;
					world.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
					Assert.Equal( "TestCamera", Assert.Single( cameras ).CameraName );
				}
				finally
				{
					// The shutdown sits in finally so that a failing assert still stops the
					// renderer before the next test in the collection starts it.
					RendererWorld.Shutdown();
				}
				Assert.Null( RendererWorld.Instance );
				Assert.Null( SceneManager.Instance );

				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				RendererWorld.Shutdown();
			}
		}

		[Fact]
		public void AFailedStartLeavesNothingStarted()
		{
			using( Form form = new Form() )
			{
				//the render window cannot be made, after the render system has started
				Assert.False( TestRenderer.Start( form, new Vec2i( 0, 0 ), new TestRenderer.Timer() ) );
				Assert.Null( RendererWorld.Instance );
				Assert.Null( RenderSystem.Instance );

				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				RendererWorld.Shutdown();
			}
		}
	}
}
