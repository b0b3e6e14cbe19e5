using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
using Engine;

namespace Engine.Renderer
{

	internal struct MyOgreSceneManager
	{
		/// <summary>
		/// Creates a particle system.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createParticleSystem", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createParticleSystem( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.LPWStr )] string templateName );

		/// <summary>
		/// Destroys a particle system created through createParticleSystem.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyParticleSystem", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyParticleSystem( void* _this, void* particleSystem );

		/// <summary>
		/// Creates a ribbon trail.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createRibbonTrail", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createRibbonTrail( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Destroys a ribbon trail created through createRibbonTrail.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyRibbonTrail", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyRibbonTrail( void* _this, void* ribbonTrail );

		/// <summary>
		/// Creates a billboard set.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createBillboardSet", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createBillboardSet( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, int poolSize );

		/// <summary>
		/// Destroys a billboard set created by the createBillboardSet method.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyBillboardSet", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyBillboardSet( void* _this, void* billboardSet );

		/// <summary>
		/// Creates an entity (instance of a model) which is ready to be attached to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createEntity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createEntity( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name, [MarshalAs( UnmanagedType.LPWStr )] string meshName, out IntPtr error );

		/// <summary>
		/// Destroys an entity.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyEntity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyEntity( void* _this, void* entity );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setCallbackDelegates", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCallbackDelegates( void* _this,
			updateSceneGraphFromOgreDelegate updateSceneGraphFromOgre,
			findVisibleObjectsFromOgreDelegate findVisibleObjectsFromOgre,
			doRenderObjectPassEventFromOgreDelegate doRenderObjectPassEventFromOgre,
			preRenderVisibleObjectsFromOgreDelegate preRenderVisibleObjectsFromOgre,
			postRenderVisibleObjectsFromOgreDelegate postRenderVisibleObjectsFromOgre,
			findShadowCastersForLightFromOgreDelegate findShadowCastersForLightFromOgre,
			findLightsAffectingFrustumFromOgreDelegate findLightsAffectingFrustumFromOgre,
			getShadowmapCameraSetupFromOgreDelegate getShadowmapCameraSetupFromOgre,
			renderSceneAfterFromOgreDelegate renderSceneAfterFromOgre,
			prepareRenderQueueFromOgreDelegate prepareRenderQueueFromOgre,
			beginCameraStatisticsCountingFromOgreDelegate beginCameraStatisticsCountingFromOgre,
			endCameraStatisticsCountingFromOgreDelegate endCameraStatisticsCountingFromOgre );

		/// <summary>
		/// Creates a scene node from the built-in implementation.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createSceneNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createSceneNode( void* _this );

		/// <summary>
		/// Destroys the custom scene node created by the createSceneNode method.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroySceneNode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroySceneNode( void* _this, void* sceneNode );

		/// <summary>
		/// Returns whether a camera with the given name exists.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_hasCamera", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool hasCamera( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Creates a camera to be managed by this scene manager.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createCamera", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createCamera( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Destroys the given camera.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyCamera", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyCamera( void* _this, void* camera );

		/// <summary>
		/// Creates a light for use in the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_createLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createLight( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Removes and destroys a light from the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyLight( void* _this, void* light );

		/// <summary>
		/// Returns a pointer to the default ambient light in use in this scene manager.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getAmbientLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getAmbientLight( void* _this );

		/// <summary>
		/// Sets the default ambient light in use in this scene manager.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setAmbientLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAmbientLight( void* _this, ref ColorValue value );

		/// <summary>
		/// Gets the level of additive lighting to use when rendering areas that are in shadow.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getShadowColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getShadowColour( void* _this );
		/// <summary>
		/// Sets the level of additive lighting to use when rendering areas that are in shadow.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowColour( void* _this, ref ColorValue value );

		/// <summary>
		/// Gets the distance at which shadows are no longer rendered.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getShadowFarDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getShadowFarDistance( void* _this );
		/// <summary>
		/// Sets the distance at which shadows are no longer rendered.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowFarDistance", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowFarDistance( void* _this, float value );

		/// <summary>
		/// Sets the distance from the shadow camera at which texture shadows will begin to fade
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureFadeStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowTextureFadeStart( void* _this, float value );

		/// <summary>
		/// Returns true if back faces of models are rendered into shadow textures.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getShadowCasterRenderBackFaces", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getShadowCasterRenderBackFaces( void* _this );
		/// <summary>
		/// Sets whether or not models are rendered into shadow textures with backfaces option.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowCasterRenderBackFaces", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowCasterRenderBackFaces( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// Returns true if texture shadows allow self-shadowing.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getShadowTextureSelfShadow", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getShadowTextureSelfShadow( void* _this );
		/// <summary>
		/// Sets whether texture shadows allow self-shadowing or not.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureSelfShadow", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowTextureSelfShadow( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// Sets the shadow texture caster material for a single texture shadow.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureCasterMaterial", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowTextureCasterMaterial( void* _this, RenderLightType lightType, [MarshalAs( UnmanagedType.LPWStr )] string value );

		/// <summary>
		/// Sets the fogging mode applied to the scene.
		/// This method sets up fogging over the entire scene for both fixed-function and
		/// programmable pipeline. This is traditional distance-fogging which is applied at
		/// the end of rendering in screen space.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setFog", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setFog( void* _this, FogMode mode, ref ColorValue color, float expDensity, float linearStart, float linearEnd );

		/// <summary>
		/// Returns the fog mode applied to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getFogMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe FogMode getFogMode( void* _this );
		/// <summary>
		/// Returns the fog colour applied to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getFogColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getFogColour( void* _this );
		/// <summary>
		/// Returns the fog start distance applied to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getFogStart", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogStart( void* _this );
		/// <summary>
		/// Returns the fog end distance applied to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getFogEnd", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogEnd( void* _this );
		/// <summary>
		/// Returns the fog density applied to the scene.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getFogDensity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getFogDensity( void* _this );

		/// <summary>
		/// Notifies the scene manager that the lights have changed.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_notifyLightsDirty", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void _notifyLightsDirty( void* _this );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_addRenderQueueListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void addRenderQueueListener( void* _this, void* listener );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_removeRenderQueueListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeRenderQueueListener( void* _this, void* listener );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowTechnique( void* _this, NativeShadowType value );

		/// <summary>
		/// Register a listener for SceneManager events.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_addListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void addListener( void* _this, void* listener );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_removeListener", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeListener( void* _this, void* listener );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getLightsAffectingFrustum_size", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int _getLightsAffectingFrustum_size( void* _this );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getLightsAffectingFrustum_item", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* _getLightsAffectingFrustum_item( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getCurrentViewport", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getCurrentViewport( void* _this );

		/// <summary>
		/// Returns the number of particle systems which have had their bounds updated.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getParticleSystemsBoundsUpdatedCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getParticleSystemsBoundsUpdatedCount( void* _this );
		/// <summary>
		/// Fills the list with the particle systems which have had their bounds updated.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_getParticleSystemsBoundsUpdated", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getParticleSystemsBoundsUpdated( void* _this, void* list );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_clearParticleSystemsBoundsUpdated", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void clearParticleSystemsBoundsUpdated( void* _this );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_GetCurrentRenderPass", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* GetCurrentRenderPass( void* _this );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_ResetCurrentRenderPass", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void ResetCurrentRenderPass( void* _this );

		//shadow related

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureSettings", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowTextureSettings( void* _this, PixelFormat shadowDirectionalLightTextureFormat, int shadowDirectionalLightTextureSize, int shadowDirectionalLightMaxTextureCount, int shadowDirectionalLightSplitTextureCount, float* shadowDirectionalLightSplitDistancesArray, int shadowDirectionalLightSplitDistancesLength, PixelFormat shadowSpotLightTextureFormat, int shadowSpotLightTextureSize, int shadowSpotLightMaxTextureCount, PixelFormat shadowPointLightTextureFormat, int shadowPointLightTextureSize, int shadowPointLightMaxTextureCount );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_destroyShadowTextures", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void destroyShadowTextures( void* _this );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_findShadowCastersForLight_addMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void findShadowCastersForLight_addMovableObject( void* _this, void* movableObject );
		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_findShadowCastersForLight_addStaticMeshObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void findShadowCastersForLight_addStaticMeshObject( void* _this, void* renderable );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_findLightsAffectingFrustum_addLight", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void findLightsAffectingFrustum_addLight( void* _this, void* light, [MarshalAs( UnmanagedType.U1 )] bool allowCastShadows );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setDrawShadowDebugging", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDrawShadowDebugging( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setShadowLightBias", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setShadowLightBias( void* _this, RenderLightType lightType, int directionalLightPSSMIndex, float constant, float slope );

		[DllImport( "OgreMain", EntryPoint = "MyOgreSceneManager_setStencilShadowsMaterial", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setStencilShadowsMaterial( void* _this, RenderLightType lightType, [MarshalAs( UnmanagedType.LPWStr )] string value );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void updateSceneGraphFromOgreDelegate( void* camera );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void findVisibleObjectsFromOgreDelegate( void* camera, [MarshalAs( UnmanagedType.U1 )] bool onlyShadowCasters );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void doRenderObjectPassEventFromOgreDelegate( ref Vec3 objectWorldPosition );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void preRenderVisibleObjectsFromOgreDelegate( void* currentViewport );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void postRenderVisibleObjectsFromOgreDelegate();
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void findShadowCastersForLightFromOgreDelegate( void* light, void* camera );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void findLightsAffectingFrustumFromOgreDelegate( void* camera );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void getShadowmapCameraSetupFromOgreDelegate( void* camera, void* light, void* textureCamera, int iteration, [MarshalAs( UnmanagedType.U1 )] ref bool skipThisShadowmap );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void renderSceneAfterFromOgreDelegate( void* camera, void* viewport );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void prepareRenderQueueFromOgreDelegate();
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void beginCameraStatisticsCountingFromOgreDelegate( void* camera, Camera.Purposes purpose );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void endCameraStatisticsCountingFromOgreDelegate( int faces, int batches, int lights );
	}




}
