using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;

namespace Renderer.Tests
{
	//Starts the renderer as a host does: on a form, with the host's clock and lighting policy.
	//Tests that start it belong to the collection "Renderer", which runs one test at a time.
	static class TestRenderer
	{
		//the host's clock, set by the test
		public class Timer : _RenderTimerManager
		{
			public float time;

			public override double GetSystemTime() { return time; }
			public override float GetEngineTime() { return time; }
			public override bool IsSystemPause() { return false; }
		}

		//the host's lighting policy: no lights, no shadows
		public class LowLevelMethods : RenderingLowLevelMethods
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

		public static bool Start( Form form, Vec2i size, Timer timer, RenderingLowLevelMethods lowLevelMethods = null )
		{
			return RendererWorld.Init( "RenderSystem_GL", form.Handle, size, lowLevelMethods ?? new LowLevelMethods(), timer );
		}
	}
}
