/*
 * Declares P/Invoke bindings into OgreMain for a native scene manager: creating and destroying
 * scene objects, reading and writing ambient, shadow and fog settings, registering native
 * listeners, and installing twelve managed callbacks the native side can invoke. Every extern
 * takes the scene manager pointer as its first argument, and created objects come back as raw
 * pointers that are handed to the matching destroy call. Some entry points are read in groups,
 * such as a size followed by per-index items, or a count, a copy into a buffer and a clear.
 * Others, named after the callbacks, push shadow casters and lights back to the native side.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using System.Security;

namespace OgreInterop2
{
	/// <summary>
	/// Holds only static externs and delegate types with no fields, so the scene manager pointer
	/// has to be supplied on every call.
	/// </summary>
	internal unsafe struct SceneManagerNative
	{
		/// <summary>
		/// templateName is marshaled as a UTF-16 wide string; the returned particle system pointer
		/// is released by passing it to destroyParticleSystem with the same instance.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createParticleSystem", CallingConvention = CallingConvention.Cdecl)] public static extern void* createParticleSystem( void* instance, [MarshalAs( UnmanagedType.LPWStr )] string templateName );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyParticleSystem", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyParticleSystem( void* instance, void* psys );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createRibbonTrail", CallingConvention = CallingConvention.Cdecl)] public static extern void* createRibbonTrail( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyRibbonTrail", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyRibbonTrail( void* instance, void* trail );
		/// <summary>
		/// poolSize crosses as a 32-bit int with no range check on this side, so a negative value
		/// reaches native code unchanged.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createBillboardSet", CallingConvention = CallingConvention.Cdecl)] public static extern void* createBillboardSet( void* instance, int poolSize );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyBillboardSet", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyBillboardSet( void* instance, void* set );
		/// <summary>
		/// Besides the entity pointer, the native side writes an IntPtr into loadingState, which
		/// this code does not interpret; the caller reads it after the call returns.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createEntity", CallingConvention = CallingConvention.Cdecl)] public static extern void* createEntity( void* instance, [MarshalAs( UnmanagedType.LPWStr )] string entityName, out IntPtr loadingState );
		/// <summary>
		/// Each destroy call takes the scene manager that created the object; a pointer from
		/// another manager or one already destroyed is not detected on this side.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyEntity", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyEntity( void* instance, void* entity );

		//callbacks
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void updateSceneGraphFromOgreDelegate( void* camera );

		/// <summary>
		/// onlyShadowCasters arrives as a single byte because of U1, so the native caller must pass
		/// a one-byte bool.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void findVisibleObjectsFromOgreDelegate( void* camera, [MarshalAs( UnmanagedType.U1 )] bool onlyShadowCasters );

		/// <summary>
		/// Vec3 arrives by reference to the native vector, so its layout must match what the native
		/// caller points to.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void doRenderObjectPassEventFromOgreDelegate( ref Vec3 objectWorldPosition );

		/// <summary>
		/// The viewport arrives as an untyped pointer, as the inline comment notes; nothing here
		/// checks it for null.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void preRenderVisibleObjectsFromOgreDelegate( void* /*Viewport*/ currentViewport );

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void postRenderVisibleObjectsFromOgreDelegate();

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void findShadowCastersForLightFromOgreDelegate( void* light, void* camera );

		/// <summary>
		/// The callback answers through skipThisShadowmap, a one-byte ref bool that the marshaler
		/// copies back, so setting it to true in managed code is seen by the native caller after
		/// return; iteration is passed through as an int.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void getShadowmapCameraSetupFromOgreDelegate( void* camera, void* light, void* textureCamera, int iteration, [MarshalAs( UnmanagedType.U1 )] ref bool skipThisShadowmap );

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void findLightsAffectingFrustumFromOgreDelegate( void* camera );

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void renderSceneAfterFromOgreDelegate( void* camera, void* viewport );

		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		public delegate void prepareRenderQueueFromOgreDelegate();

		/// <summary>
		/// Installs all twelve callbacks in one call, matched by position; this order differs from
		/// the declaration order of the delegate types above, with the frustum-lights callback
		/// before the shadowmap setup one, so reorder only together with the native signature. The
		/// native side keeps these function pointers, so every delegate passed here must stay
		/// referenced by managed code for as long as this scene manager may call it.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setCallbackDelegates", CallingConvention = CallingConvention.Cdecl)]
		unsafe public static extern void setCallbackDelegates( void* instance,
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


		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createSceneNode", CallingConvention = CallingConvention.Cdecl)] public static extern void* createSceneNode( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroySceneNode", CallingConvention = CallingConvention.Cdecl)] public static extern void destroySceneNode( void* instance, void* node );

		/// <summary>
		/// hasCamera tests a name before createCamera is given the same wide-string name; its bool
		/// result is read back as one byte.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_hasCamera", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool hasCamera( void* instance, [MarshalAs( UnmanagedType.LPWStr )] string name );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createCamera", CallingConvention = CallingConvention.Cdecl)] public static extern void* createCamera( void* instance, [MarshalAs( UnmanagedType.LPWStr )] string cameraName );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyCamera", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyCamera( void* instance, void* camera );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_createLight", CallingConvention = CallingConvention.Cdecl)] public static extern void* createLight( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyLight", CallingConvention = CallingConvention.Cdecl)] public static extern void destroyLight( void* instance, void* light );

		/// <summary>
		/// The ambient colour getter, like the shadow and fog colour getters below, returns the
		/// address of a native colour rather than a ColorValue, while the setters copy a ColorValue
		/// in by reference.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getAmbientLight", CallingConvention = CallingConvention.Cdecl)] public static extern void* getAmbientLight( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setAmbientLight", CallingConvention = CallingConvention.Cdecl)] public static extern void setAmbientLight( void* instance, ref ColorValue color );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getShadowColour", CallingConvention = CallingConvention.Cdecl)] public static extern void* getShadowColour( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowColour", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowColour( void* instance, ref ColorValue color );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getShadowFarDistance", CallingConvention = CallingConvention.Cdecl)] public static extern float getShadowFarDistance( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowFarDistance", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowFarDistance( void* instance, float distance );

		/// <summary>
		/// Only the fade start is settable here; no matching getter is declared.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureFadeStart", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowTextureFadeStart( void* instance, float fadeStart );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getShadowCasterRenderBackFaces", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getShadowCasterRenderBackFaces( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowCasterRenderBackFaces", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowCasterRenderBackFaces( void* instance, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getShadowTextureSelfShadow", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getShadowTextureSelfShadow( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureSelfShadow", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowTextureSelfShadow( void* instance, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// The caster material is set per RenderLightType, with the material name sent as a wide
		/// string; the enum crosses as its underlying integer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureCasterMaterial", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowTextureCasterMaterial( void* instance, RenderLightType light, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// Fog is written in one call with mode, colour, exponential density and linear start and
		/// end, but read back field by field; FogMode crosses as its underlying integer, so its
		/// values must match the native enum.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setFog", CallingConvention = CallingConvention.Cdecl)] public static extern void setFog( void* instance, FogMode fogMode, ref ColorValue color, float expDensity, float linearStart, float linearEnd );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getFogMode", CallingConvention = CallingConvention.Cdecl)] public static extern FogMode getFogMode( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getFogColour", CallingConvention = CallingConvention.Cdecl)] public static extern void* getFogColour( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getFogStart", CallingConvention = CallingConvention.Cdecl)] public static extern float getFogStart( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getFogEnd", CallingConvention = CallingConvention.Cdecl)] public static extern float getFogEnd( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getFogDensity", CallingConvention = CallingConvention.Cdecl)] public static extern float getFogDensity( void* instance );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_notifyLightsDirty", CallingConvention = CallingConvention.Cdecl)] public static extern void _notifyLightsDirty( void* instance );

		/// <summary>
		/// Listeners are raw native pointers; removal takes the pointer that was added, and nothing
		/// on this side keeps a listener alive while it is registered.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_addRenderQueueListener", CallingConvention = CallingConvention.Cdecl)] public static extern void addRenderQueueListener( void* instance, void* newListener );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_removeRenderQueueListener", CallingConvention = CallingConvention.Cdecl)] public static extern void removeRenderQueueListener( void* instance, void* delListener );

		/// <summary>
		/// NativeShadowType crosses as its underlying integer, so its values must line up with the
		/// native shadow technique enum.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTechnique", CallingConvention = CallingConvention.Cdecl)] public static extern void setShadowTechnique( void* instance, NativeShadowType technique );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_addListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addListener( void* instance, void* newListener );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_removeListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeListener( void* instance, void* delListener );


		/// <summary>
		/// Lights affecting the frustum are read as a size and then one item per index from 0 to
		/// size minus 1; the index is not checked on this side.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getLightsAffectingFrustum_size", CallingConvention = CallingConvention.Cdecl)]
		public static extern int _getLightsAffectingFrustum_size( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getLightsAffectingFrustum_item", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* _getLightsAffectingFrustum_item( void* instance, int index );


		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getCurrentViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getCurrentViewport( void* instance );



		/// <summary>
		/// Particle systems with updated bounds are exposed as a count, a copy into output and a
		/// clear. Output is an untyped address with no length passed, so the buffer's size has to
		/// come from the count and it must stay pinned during the copy.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getParticleSystemsBoundsUpdatedCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getParticleSystemsBoundsUpdatedCount( void* instance );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_getParticleSystemsBoundsUpdated", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getParticleSystemsBoundsUpdated( void* instance, void* output );

		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_clearParticleSystemsBoundsUpdated", CallingConvention = CallingConvention.Cdecl)]
		public static extern void clearParticleSystemsBoundsUpdated( void* instance );


		/// <summary>
		/// Returns the current render pass as a raw pointer; ResetCurrentRenderPass below takes
		/// only the scene manager.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_GetCurrentRenderPass", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* GetCurrentRenderPass( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_ResetCurrentRenderPass", CallingConvention = CallingConvention.Cdecl)]
		public static extern void ResetCurrentRenderPass( void* instance );

		/// <summary>
		/// split is a raw float pointer with no length argument, so its array must be pinned, for
		/// example with fixed, and hold as many entries as the native side reads. The rs_ and
		/// recvMat_ arguments pass straight through, and all sizes cross as 32-bit ints with no
		/// checks here.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowTextureSettings", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setShadowTextureSettings( void* instance, PixelFormat pixelFormat, int num, int width, int height, float* split, int rs_num, PixelFormat rs_format, int rs_width, int rs_height, PixelFormat rs_depthFormat, int recvMat_tex_num, int recvMat_tex_unit_num );

		/// <summary>
		/// Shadow textures and additional MRTs are destroyed by separate calls that take only the
		/// scene manager.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyShadowTextures", CallingConvention = CallingConvention.Cdecl)]
		public static extern void destroyShadowTextures( void* instance );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_destroyAdditionalMRTs", CallingConvention = CallingConvention.Cdecl)]
		public static extern void destroyAdditionalMRTs( void* instance );

		/// <summary>
		/// By name these adders pair with the findShadowCastersForLight and
		/// findLightsAffectingFrustum callbacks; every object pointer passes straight through
		/// unchecked.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_findShadowCastersForLight_addMovableObject", CallingConvention = CallingConvention.Cdecl)]
		public static extern void findShadowCastersForLight_addMovableObject( void* instance, void* node );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_findShadowCastersForLight_addStaticMeshObject", CallingConvention = CallingConvention.Cdecl)]
		public static extern void findShadowCastersForLight_addStaticMeshObject( void* instance, void* node );
		/// <summary>
		/// setHasLights is marshaled as one byte, like every other bool in this struct.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_findLightsAffectingFrustum_addLight", CallingConvention = CallingConvention.Cdecl)]
		public static extern void findLightsAffectingFrustum_addLight( void* instance, void* light, [MarshalAs( UnmanagedType.U1 )] bool setHasLights );
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setDrawShadowDebugging", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setDrawShadowDebugging( void* instance, [MarshalAs( UnmanagedType.U1 )] bool value );
		/// <summary>
		/// Bias is set per RenderLightType, with num as an int and the directional offset and scale
		/// as floats.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setShadowLightBias", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setShadowLightBias( void* instance, RenderLightType type, int num, float dirLightOffset, float dirLightScale );
		/// <summary>
		/// The stencil shadow material name is sent as a wide string for the given light type.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "MyOgreSceneManager_setStencilShadowsMaterial", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setStencilShadowsMaterial( void* instance, RenderLightType type, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// purpose crosses as the Camera.Purposes integer, and both compositor names arrive as raw
		/// IntPtr addresses that managed code converts itself.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void beginCameraStatisticsCountingFromOgreDelegate( void* camera, Camera.Purposes purpose, IntPtr compositorNamePointer, IntPtr compositorPassNamePointer );
		/// <summary>
		/// Face, batch and light counts arrive as 32-bit ints and pair by name with the begin
		/// callback above.
		/// </summary>
		[UnmanagedFunctionPointer(CallingConvention.Cdecl)]
		unsafe public delegate void endCameraStatisticsCountingFromOgreDelegate( int faces, int batches, int lights );
	}
}
