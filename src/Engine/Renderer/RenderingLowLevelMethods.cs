/*
 * Declares the callbacks the native renderer invokes to ask the managed side which lights, shadow
 * casters and objects apply to a camera. Implementations answer by filling the lists passed in or
 * by setting the ref flag.
 */
#region Using directives
using System.Collections.Generic;
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Methods called from "Renderer.cpp".
	/// </summary>
	public abstract class RenderingLowLevelMethods
	{
		/// <summary>
		/// A mutable struct, so changing an item read from a List indexer alters only the copy.
		/// </summary>
		public struct LightItem
		{
			RenderLight light;
			bool allowCastShadows;

			///////////////////////////////////////////

			public LightItem( RenderLight light, bool allowCastShadows )
			{
				this.light = light;
				this.allowCastShadows = allowCastShadows;
			}

			public RenderLight Light
			{
				get { return light; }
				set { light = value; }
			}
			public bool AllowCastShadows
			{
				get { return allowCastShadows; }
				set { allowCastShadows = value; }
			}
		}

		///////////////////////////////////////////

		public abstract void OnSceneManagementUpdateShadowSettings();

		///////////////////////////////////////////

		public abstract void OnGetShadowmapCameraSetup( Camera mainCamera, RenderLight light, int directionalLightPSSMTextureIndex, int pointLightFaceIndex, Camera lightCamera, ref bool skipThisShadowmap );

		/// <summary>
		/// The implementation adds an entry to outLights for each light that affects the camera.
		/// </summary>
		public abstract void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights );

		/// <summary>
		/// Casters go into two lists, one for scene nodes and one for static mesh objects.
		/// </summary>
		public abstract void OnSceneManagementGetShadowCastersForLight( Camera mainCamera, RenderLight light,
			int directionalLightPSSMTextureIndex, Vec3 pointLightFaceDirection, List<SceneNode> outSceneNodes,
			List<StaticMeshObject> outStaticMeshObjects );

		public abstract bool OnSceneManagementIsAllowPortalSystem( Camera camera );

		public abstract void OnSceneManagementGetObjectsForCamera( Camera camera, List<SceneNode> outSceneNodes,
			List<StaticMeshObject> outStaticMeshObjects );

		/// <summary>
		/// The two overloads differ only in the kind of object being lit.
		/// </summary>
		public abstract void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
			StaticMeshObject staticMeshObject );

		public abstract void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
			SceneNode sceneNode );
	}
}
