using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	[Collection( "Renderer" )]
	public class RendererWorldTests
	{
		//the host's clock, set by the test
		class TestTimer : _RenderTimerManager
		{
			public float time;

			public override double GetSystemTime() { return time; }
			public override float GetEngineTime() { return time; }
			public override bool IsSystemPause() { return false; }
		}

		//the host's lighting policy: no lights, no shadows
		class TestLowLevelMethods : RenderingLowLevelMethods
		{
			public override void OnSceneManagementUpdateShadowSettings() { }
			public override void OnGetShadowmapCameraSetup( Camera mainCamera, RenderLight light, int directionalLightPSSMTextureIndex,
				int pointLightFaceIndex, Camera lightCamera, ref bool skipThisShadowmap ) { }
			public override void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights ) { }
			public override void OnSceneManagementGetShadowCastersForLight( Camera mainCamera, RenderLight light,
				int directionalLightPSSMTextureIndex, Vec3 pointLightFaceDirection, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects ) { }
			public override bool OnSceneManagementIsAllowPortalSystem( Camera camera ) { return false; }
			public override void OnSceneManagementGetObjectsForCamera( Camera camera, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects ) { }
			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				StaticMeshObject staticMeshObject ) { }
			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				SceneNode sceneNode ) { }
		}

		static bool Start( Form form, Vec2i size, TestTimer timer )
		{
			return RendererWorld.Init( "RenderSystem_GL", form.Handle, size, new TestLowLevelMethods(), timer );
		}

		[Fact]
		public void StartsRendersFramesOnAHiddenFormAndShutsDown()
		{
			using( Form form = new Form() )
			{
				TestTimer timer = new TestTimer();
				Assert.True( Start( form, new Vec2i( 320, 240 ), timer ) );
				try
				{
					RendererWorld world = RendererWorld.Instance;
					Assert.NotNull( world );
					Assert.NotNull( SceneManager.Instance );

					Camera camera = SceneManager.Instance.CreateCamera( "TestCamera" );
					Viewport viewport = world.RenderWindow.AddViewport( camera );
					Assert.Same( world.RenderWindow, viewport.ParentRenderTarget );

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
					RendererWorld.Shutdown();
				}
				Assert.Null( RendererWorld.Instance );
				Assert.Null( SceneManager.Instance );

				Assert.True( Start( form, new Vec2i( 320, 240 ), new TestTimer() ) );
				RendererWorld.Shutdown();
			}
		}

		[Fact]
		public void AFailedStartLeavesNothingStarted()
		{
			using( Form form = new Form() )
			{
				//the render window cannot be made, after the render system has started
				Assert.False( Start( form, new Vec2i( 0, 0 ), new TestTimer() ) );
				Assert.Null( RendererWorld.Instance );
				Assert.Null( RenderSystem.Instance );

				Assert.True( Start( form, new Vec2i( 320, 240 ), new TestTimer() ) );
				RendererWorld.Shutdown();
			}
		}
	}
}
