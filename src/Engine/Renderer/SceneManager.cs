/*
 * Wraps a single native scene manager, reached through one static pointer and a static singleton,
 * and implements the managed side of its rendering callbacks. The constructor registers twelve
 * managed callbacks with the native object, registers every internal render queue group and builds
 * an octree scene graph. The native side then calls back per camera to find visible objects,
 * shadow casters and lights, to set up shadow map cameras and to draw GUI after the scene; these
 * callbacks map native pointers back to managed cameras, lights, viewports and render targets
 * through RendererWorld dictionaries. Fog, shadow and sky box settings are forwarded natively, fog
 * and shadow changes raise an event that can be deferred and merged, and spatial queries resolve
 * octree indices through sceneGraphObjects.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Scene management class.
	/// </summary>
	public sealed class SceneManager
	{
		/// <summary>
		/// Set by the constructor and cleared by OnShutdown; the static callbacks reach all
		/// instance state through it, and a second construction replaces both it and realObject.
		/// </summary>
		static SceneManager instance;

		/// <summary>
		/// Native scene manager passed to every _SceneManager call; static so the static callbacks
		/// can use it, and null after shutdown.
		/// </summary>
		internal static unsafe _SceneManager* realObject;

		/// <summary>
		/// Optional replacement for the default visible-object search in
		/// FindVisibleObjectsFromOgre; when null, every visible scene node is added to the render
		/// queue.
		/// </summary>
		SceneManager._FindVisibleObjectsDelegate _findVisibleObjects;
		/// <summary>
		/// Optional replacement for gathering candidate shadow casters in
		/// FindShadowCastersForLightFromOgre; when null, all visible scene nodes and static mesh
		/// objects are candidates.
		/// </summary>
		SceneManager._FindStencilShadowCastersForLightDelegate _findStencilShadowCastersForLight;

		/// <summary>
		/// These fields hold the delegates handed to native code by setCallbackDelegates;
		/// marshalling does not keep a delegate alive, so each must stay referenced for as long as
		/// native code may call it.
		/// </summary>
		_SceneManager.updateSceneGraphFromOgreDelegate updateSceneGraphFromOgreDelegateThisPtr;
		_SceneManager.findVisibleObjectsFromOgreDelegate findVisibleObjectsFromOgreDelegateThisPtr;
		_SceneManager.doRenderObjectPassEventFromOgreDelegate doRenderObjectPassEventFromOgreDelegateThisPtr;
		_SceneManager.preRenderVisibleObjectsFromOgreDelegate preRenderVisibleObjectsFromOgreDelegateThisPtr;
		_SceneManager.postRenderVisibleObjectsFromOgreDelegate postRenderVisibleObjectsFromOgreDelegateThisPtr;
		_SceneManager.findShadowCastersForLightFromOgreDelegate findShadowCastersForLightFromOgreDelegateThisPtr;
		_SceneManager.findLightsAffectingFrustumFromOgreDelegate findLightsAffectingFrustumFromOgreDelegateThisPtr;
		_SceneManager.getShadowmapCameraSetupFromOgreDelegate getShadowmapCameraSetupFromOgreDelegateThisPtr;
		_SceneManager.renderSceneAfterFromOgreDelegate renderSceneAfterFromOgreDelegateThisPtr;
		_SceneManager.prepareRenderQueueFromOgreDelegate prepareRenderQueueFromOgreDelegateThisPtr;
		_SceneManager.beginCameraStatisticsCountingFromOgreDelegate beginCameraStatisticsCountingFromOgreDelegateThisPtr;
		_SceneManager.endCameraStatisticsCountingFromOgreDelegate endCameraStatisticsCountingFromOgreDelegateThisPtr;

		/// <summary>
		/// Pending light and shadow camera; FindVisibleObjectsFromOgre consumes the pair when the
		/// native camera matches currentShadowCamera and then clears both.
		/// </summary>
		internal unsafe _RenderLight* currentShadowLight;
		internal unsafe _Camera* currentShadowCamera;

		/// <summary>
		/// Managed copy of the technique; native code receives a mapped value that does not
		/// distinguish the shadow map levels, so this field is the one to read.
		/// </summary>
		ShadowTechniques shadowTechnique;

		//sky box
		string[] skyBoxMaterialNames;
		/// <summary>
		/// Six plane meshes and their objects, indexed by side 0 to 5 in the order Front, Back,
		/// Left, Right, Up, Down; both are null when no sky box is set.
		/// </summary>
		Mesh[] skyBoxMeshes;
		MeshObject[] skyBoxMeshObjects;
		/// <summary>
		/// Holds all six sky objects; it is not culled and UpdateSkyBoxNode moves and scales it for
		/// each rendering camera.
		/// </summary>
		SceneNode skyBoxNode;

		/// <summary>
		/// Octree of scene nodes and static mesh objects; its query results are indices into
		/// sceneGraphObjects.
		/// </summary>
		OctreeContainer sceneGraph;

		/// <summary>
		/// Camera last reported by UpdateSceneGraphFromOgre; it is never cleared, so it keeps the
		/// last known camera.
		/// </summary>
		Camera currentUpdatingCamera;
		/// <summary>
		/// Set in PreRenderVisibleObjectsFromOgre so that PostRenderVisibleObjectsFromOgre resets
		/// the scissor test only when it was turned on.
		/// </summary>
		bool scissorTestEnabled;

		bool drawShadowDebugging;
		/// <summary>
		/// Constant bias in X and slope bias in Y, as packed by SetShadowLightBias.
		/// </summary>
		Vec2 shadowPointLightAdvancedBias;
		Vec2 shadowSpotLightAdvancedBias;

		/// <summary>
		/// While true, OnSetFogOrShadowSettings only records a pending call; the three flags below
		/// accumulate until SetPreventFogAndShadowSettingsChangedEvent(false) fires one merged
		/// event.
		/// </summary>
		bool preventFogAndShadowSettingsChangedEvent;
		bool FogAndShadowSettingsChanged2Call;
		bool FogAndShadowSettingsChanged2Call_ParamFog;
		bool FogAndShadowSettingsChanged2Call_ParamShadow;

		/// <summary>
		/// Only stored and returned here; set and cleared by SetOverrideVisibleObjects and
		/// ResetOverrideVisibleObjects.
		/// </summary>
		OverrideVisibleObjectsClass overrideVisibleObjects;

		FogAndShadowSettingsChangedDelegate fogAndShadowSettingsChanged;
		SceneManager.RenderDelegate _render;

		/// <summary>
		/// Registries of live wrappers with initial capacities; OnShutdown disposes whatever
		/// remains in sceneNodes and movableObjects.
		/// </summary>
		internal Set<SceneNode> sceneNodes = new Set<SceneNode>( 256 );
		internal Set<MovableObject> movableObjects = new Set<MovableObject>( 256 );
		/// <summary>
		/// Maps native particle system pointers to wrappers so UpdateParticleSystemsBounds can
		/// resolve the pointers native code reports.
		/// </summary>
		internal Dictionary<IntPtr, ParticleSystem> particleSystems = new Dictionary<IntPtr, ParticleSystem>( 128 );

		/// <summary>
		/// Cached so ShadowTextureFadeStart can skip the native call when the value is unchanged.
		/// </summary>
		float shadowTextureFadeStart = 0.9f;

		/// <summary>
		/// Shadow texture settings cached for the read-only getters; they are replaced only
		/// together, by SetShadowTextureSettings.
		/// </summary>
		PixelFormat shadowDirectionalLightTextureFormat = PixelFormat.X8R8G8B8;
		int shadowDirectionalLightTextureSize = 512;
		int shadowDirectionalLightMaxTextureCount = 1;
		int shadowDirectionalLightSplitTextureCount = 1;
		/// <summary>
		/// Empty until SetShadowTextureSettings; its length is passed to native code along with the
		/// pinned pointer.
		/// </summary>
		float[] shadowDirectionalLightSplitDistances = new float[ 0 ];
		PixelFormat shadowSpotLightTextureFormat = PixelFormat.X8R8G8B8;
		int shadowSpotLightTextureSize = 512;
		int shadowSpotLightMaxTextureCount = 1;
		PixelFormat shadowPointLightTextureFormat = PixelFormat.X8R8G8B8;
		int shadowPointLightTextureSize = 256;
		int shadowPointLightMaxTextureCount = 1;

		internal Set<StaticMeshObject> staticMeshObjects = new Set<StaticMeshObject>( 128 );
		/// <summary>
		/// Objects with scene management culling turned off, exposed through the underscored
		/// read-only properties.
		/// </summary>
		internal Set<SceneNode> noSceneManagementCullingSceneNodes = new Set<SceneNode>();
		internal Set<StaticMeshObject> noSceneManagementCullingStaticMeshObjects = new Set<StaticMeshObject>();

		bool drawModels = true;
		bool drawEffects = true;

		/// <summary>
		/// Maps native pass pointers to Pass wrappers so DoRenderObjectPassEventFromOgre can
		/// forward per-object render events.
		/// </summary>
		internal Dictionary<IntPtr, Pass> passes = new Dictionary<IntPtr, Pass>();

		/// <summary>
		/// Same defaults that _ResetSkyBox restores.
		/// </summary>
		string skyBoxTextureName = "";
		ColorValue skyBoxColorScale = new ColorValue( 1, 1, 1 );

		/// <summary>
		/// Entry i corresponds to object index i returned by the octree; GetSceneGraphObject yields
		/// the scene node when set, else the static mesh object.
		/// </summary>
		internal List<SceneGraphObjectData> sceneGraphObjects = new List<SceneGraphObjectData>( 256 );

		/// <summary>
		/// Reusable buffer for native pointers of particle systems whose bounds changed; it grows
		/// to the reported count and never shrinks.
		/// </summary>
		IntPtr[] particleSystemsBoundsUpdatedBuffer = new IntPtr[ 32 ];

		bool enableDynamicLighting = true;
		bool enable3DSceneRendering = true;

		/// <summary>
		/// One bias pair per directional light split index, so indices 0 to 9 are valid in
		/// GetShadowLightBias and SetShadowLightBias; a larger index throws
		/// IndexOutOfRangeException.
		/// </summary>
		Vec2[] shadowDirectionalLightAdvancedBiases = new Vec2[ 10 ];
		/// <summary>
		/// Stencil shadow material names indexed by (int)RenderLightType; three slots, matching the
		/// loop over light types 0 to 2 in ShadowTechnique.
		/// </summary>
		string[] stencilShadowsMaterials = new string[] { "", "", "" };

		/// <summary>
		/// Takes the native scene manager and must run before any other member is used: it
		/// publishes the singleton, registers the callbacks, then registers queue groups and builds
		/// the octree.
		/// </summary>
		internal unsafe SceneManager( _SceneManager* realObject )
		{
			// Assigned before the callbacks are registered so that Instance is already set if
			// native code calls one.
			instance = this;

			SceneManager.realObject = realObject;

			// Each method group conversion creates a delegate object that is stored in a field and
			// then passed below.
			updateSceneGraphFromOgreDelegateThisPtr = UpdateSceneGraphFromOgre;
			findVisibleObjectsFromOgreDelegateThisPtr = FindVisibleObjectsFromOgre;
			doRenderObjectPassEventFromOgreDelegateThisPtr = DoRenderObjectPassEventFromOgre;
			preRenderVisibleObjectsFromOgreDelegateThisPtr = PreRenderVisibleObjectsFromOgre;
			postRenderVisibleObjectsFromOgreDelegateThisPtr = PostRenderVisibleObjectsFromOgre;
			findShadowCastersForLightFromOgreDelegateThisPtr = FindShadowCastersForLightFromOgre;
			findLightsAffectingFrustumFromOgreDelegateThisPtr = FindLightsAffectingFrustumFromOgre;
			getShadowmapCameraSetupFromOgreDelegateThisPtr = GetShadowmapCameraSetupFromOgre;
			renderSceneAfterFromOgreDelegateThisPtr = RenderSceneAfterFromOgre;
			prepareRenderQueueFromOgreDelegateThisPtr = PrepareRenderQueueFromOgre;
			beginCameraStatisticsCountingFromOgreDelegateThisPtr = BeginCameraStatisticsCountingFromOgre;
			endCameraStatisticsCountingFromOgreDelegateThisPtr = EndCameraStatisticsCountingFromOgre;

			// Argument order must match the native setCallbackDelegates signature, since each
			// delegate is bound by position.
			_SceneManager.setCallbackDelegates( (void*)SceneManager.realObject,
				updateSceneGraphFromOgreDelegateThisPtr,
				findVisibleObjectsFromOgreDelegateThisPtr,
				doRenderObjectPassEventFromOgreDelegateThisPtr,
				preRenderVisibleObjectsFromOgreDelegateThisPtr,
				postRenderVisibleObjectsFromOgreDelegateThisPtr,
				findShadowCastersForLightFromOgreDelegateThisPtr,
				findLightsAffectingFrustumFromOgreDelegateThisPtr,
				getShadowmapCameraSetupFromOgreDelegateThisPtr,
				renderSceneAfterFromOgreDelegateThisPtr,
				prepareRenderQueueFromOgreDelegateThisPtr,
				beginCameraStatisticsCountingFromOgreDelegateThisPtr,
				endCameraStatisticsCountingFromOgreDelegateThisPtr );

			// Every value of InternalRenderQueueGroupID is registered with the render queue of the
			// root, whether or not it is ever used.
			foreach( InternalRenderQueueGroupID group in Enum.GetValues( typeof( InternalRenderQueueGroupID ) ) )
				_RenderQueue.registerQueueGroup( (void*)RendererWorld.realRoot, group );

			//scene graph
			{
				// Default settings; all GetSceneObjects queries go through this octree.
				OctreeContainer.InitSettings initSettings = new OctreeContainer.InitSettings();
				sceneGraph = new OctreeContainer( initSettings );
			}
		}

		/// <summary>
		/// When instance is already null only finalization is suppressed, so a second call is
		/// harmless. Otherwise the sky box goes first, because its objects and node sit in the same
		/// registries emptied next.
		/// </summary>
		internal unsafe void OnShutdown()
		{
			if( instance != null )
			{
				_ResetSkyBox();

				// A missing RendererWorld means the renderer was shut down before this method ran,
				// which is reported through Log.Fatal.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// The loop ends only because Dispose removes the object from movableObjects; a
				// fresh enumerator each pass avoids enumerating a set that has just changed.
				while( movableObjects.Count != 0 )
				{
					IEnumerator<MovableObject> enumerator = movableObjects.GetEnumerator();
					enumerator.MoveNext();
					enumerator.Current.Dispose();
				}

				// Scene nodes are disposed after the movable objects, using the same
				// fresh-enumerator pattern.
				while( sceneNodes.Count != 0 )
				{
					IEnumerator<SceneNode> enumerator = sceneNodes.GetEnumerator();
					enumerator.MoveNext();
					enumerator.Current.Dispose();
				}

				// The native manager is destroyed only after every managed wrapper has been
				// disposed.
				_Root.destroySceneManager( (void*)realObject );

				if( sceneGraph != null )
				{
					sceneGraph.Dispose();
					sceneGraph = null;
				}

				// Cleared so that Instance reports no scene manager afterwards.
				realObject = null;
				instance = null;
			}
			GC.SuppressFinalize( this );
		}

		public static SceneManager Instance
		{
			get { return instance; }
		}

		#region Sky Box

		/// <summary>
		/// Replaces any existing sky box with six planes at unit distance from the origin forming a
		/// cube, each side using materialNames[side], and always returns true. materialNames needs
		/// at least six entries, and a null array throws at Clone. The cube is positioned and
		/// scaled per camera later by UpdateSkyBoxNode.
		/// </summary>
		public bool _SetSkyBox( string[] materialNames, string textureName, ColorValue colorScale )
		{
			_ResetSkyBox();

			// Cloned so later edits to the caller's array do not change the stored names.
			skyBoxMaterialNames = (string[])materialNames.Clone();
			skyBoxTextureName = textureName;
			skyBoxColorScale = colorScale;
			bool result;

			//create Skybox
			float skyBoxDistance = 1;

			skyBoxMeshes = new Mesh[ 6 ];
			skyBoxMeshObjects = new MeshObject[ 6 ];

			for( int side = 0; side < 6; side++ )
			{
				Vec3 planeNormal = Vec3.Zero;
				Vec3 planeUp = Vec3.Zero;
				string name2 = null;

				// Chooses the plane normal, texture up vector and name suffix per side: the four
				// walls use Z as up, while the top and bottom use minus X and plus X.
				switch( side )
				{
				case 0:
					planeNormal = -Vec3.XAxis;
					planeUp = Vec3.ZAxis;
					name2 = "Front";
					break;

				case 1:
					planeNormal = Vec3.XAxis;
					planeUp = Vec3.ZAxis;
					name2 = "Back";
					break;

				case 2:
					planeNormal = -Vec3.YAxis;
					planeUp = Vec3.ZAxis;
					name2 = "Left";
					break;

				case 3:
					planeNormal = Vec3.YAxis;
					planeUp = Vec3.ZAxis;
					name2 = "Right";
					break;

				case 4:
					planeNormal = -Vec3.ZAxis;
					planeUp = -Vec3.XAxis;
					name2 = "Up";
					break;

				case 5:
					planeNormal = Vec3.ZAxis;
					planeUp = Vec3.XAxis;
					name2 = "Down";
					break;
				}

				// With size 2 × skyBoxDistance and one segment each way, every face is a single
				// quad of edge 2 at distance 1.
				Plane plane = new Plane( planeNormal, -skyBoxDistance );
				// A unique name keeps repeated sky box creation from clashing with mesh names
				// already in use.
				string meshName = MeshManager.Instance.GetUniqueName( "_SkyBoxPlane_" + name2 );
				Mesh mesh = MeshManager.Instance.CreatePlane( meshName, plane,
					new Vec2( skyBoxDistance * 2, skyBoxDistance * 2 ), new Vec2I( 1, 1 ), false, 1, new Vec2( 1, 1 ), planeUp );

				MeshObject obj = CreateMeshObject( mesh.Name );
				// Sky faces go in an early sky queue group, cast no shadows, skip global clip
				// planes and are flagged as sky geometry.
				obj.RenderQueueGroup = RenderQueueGroups.SkiesEarly;
				obj.CastShadows = false;
				obj.SetMaterialNameForAllSubObjects( skyBoxMaterialNames[ side ] );

				foreach( MeshObject.SubObject subObject in obj.SubObjects )
					subObject.AllowFrustumGlobalClipPlanes = false;

				obj.ThisIsSkyGeometry = true;

				skyBoxMeshes[ side ] = mesh;
				skyBoxMeshObjects[ side ] = obj;
			}

			// The node is excluded from scene management culling; instead it is moved to the
			// camera every frame.
			skyBoxNode = new SceneNode();
			skyBoxNode.AllowSceneManagementCulling = false;

			for( int n = 0; n < 6; n++ )
				skyBoxNode.Attach( skyBoxMeshObjects[ n ] );

			result = true;

			return result;
		}

		/// <summary>
		/// Removes sky parameters.
		/// </summary>
		public void _ResetSkyBox()
		{
			// Objects are detached and disposed before the node, and the meshes last, once nothing
			// refers to them.
			if( skyBoxNode != null )
			{
				foreach( MeshObject skyBoxEntity in skyBoxMeshObjects )
				{
					skyBoxNode.Detach( skyBoxEntity );
					skyBoxEntity.Dispose();
				}

				skyBoxNode.Dispose();

				foreach( Mesh skyBoxMesh in skyBoxMeshes )
					skyBoxMesh.Dispose();

				skyBoxMeshes = null;
				skyBoxMeshObjects = null;

				skyBoxNode = null;
			}

			// Reset even when no sky box exists, so the getters return defaults afterwards.
			skyBoxMaterialNames = null;
			skyBoxTextureName = "";
			skyBoxColorScale = new ColorValue( 1, 1, 1 );
		}

		public string GetSkyBoxTextureName()
		{
			return skyBoxTextureName;
		}

		public ColorValue GetSkyBoxColorScale()
		{
			return skyBoxColorScale;
		}

		/// <summary>
		/// Centres the sky cube on the camera, mirrored through the reflection matrix for reflected
		/// cameras, and scales it to the midpoint of the near and far clip distances. Example: near
		/// 0.1 and far 1000 give scale 500.05, so the unit-distance faces sit 500.05 units from the
		/// camera.
		/// </summary>
		void UpdateSkyBoxNode( Camera camera )
		{
			if( skyBoxNode != null )
			{
				Vec3 position = camera.Position;
				if( camera.IsReflected() )
					position = camera.GetReflectionMatrix() * position;
				skyBoxNode.Position = position;

				float scale = ( camera.NearClipDistance + camera.FarClipDistance ) / 2;
				skyBoxNode.Scale = new Vec3( scale, scale, scale );
			}
		}

		#endregion

		public unsafe ColorValue AmbientLight
		{
			// Reads the colour directly from the native memory that getAmbientLight returns; the
			// setter passes the value by reference.
			get { return *(ColorValue*)_SceneManager.getAmbientLight( (void*)realObject ); }
			set { _SceneManager.setAmbientLight( (void*)realObject, ref value ); }
		}

		public unsafe void AddRenderQueueListener( RenderQueueListener listener )
		{
			// Registers the listener's native object; listener must not be null, since its
			// realObject is read.
			_SceneManager.addRenderQueueListener( (void*)realObject, (void*)listener.realObject );
		}

		public unsafe void RemoveRenderQueueListener( RenderQueueListener listener )
		{
			_SceneManager.removeRenderQueueListener( (void*)realObject, (void*)listener.realObject );
		}

		public unsafe RenderLight CreateLight()
		{
			// Returns null when native creation fails; otherwise each call returns a new wrapper.
			_RenderLight* light = (_RenderLight*)_SceneManager.createLight( (void*)realObject );
			if( light == null )
				return null;
			return new RenderLight( light );
		}

		/// <summary>
		/// Tries prefix0, prefix1 and so on, returning the first name with no native camera; with
		/// prefix "Cam" and Cam0 and Cam1 taken, it returns "Cam2". The loop has no upper bound.
		/// </summary>
		public unsafe string GetUniqueCameraName( string prefix )
		{
			int number = 0;
			while( true )
			{
				string name = prefix + number.ToString();

				if( !_SceneManager.hasCamera( (void*)realObject, name ) )
					return name;

				number++;
			}
		}

		/// <summary>
		/// Create a <see cref="Camera"/> for use with this SceneManager.
		/// </summary>
		/// <param name="name">
		/// Name to give the new camera.
		/// </param>
		/// <returns>
		/// A new camera.
		/// </returns>
		public unsafe Camera CreateCamera( string name )
		{
			// A duplicate name is reported through Log.Fatal before creation is attempted.
			if( _SceneManager.hasCamera( (void*)realObject, name ) )
				Log.Fatal( "Unable to create camera. Camera with name \"{0}\" already exists.", name );

			_Camera* camera = (_Camera*)_SceneManager.createCamera( (void*)realObject, name );
			if( camera == null )
				return null;

			// Passes false for the second Camera argument; the temporary shadow map wrappers in
			// the callbacks pass true.
			return new Camera( camera, false );
		}

		#region Shadow

		/// <summary>
		/// Sets the colour used to modulate areas in shadow.
		/// </summary>
		public unsafe ColorValue ShadowColor
		{
			// The getter reads native memory. The setter skips an equal colour; a change is
			// applied natively and raises the settings event with both flags false.
			get { return *(ColorValue*)_SceneManager.getShadowColour( (void*)realObject ); }
			set
			{
				if( ShadowColor == value )
					return;
				_SceneManager.setShadowColour( (void*)realObject, ref value );
				OnSetFogOrShadowSettings( false, false );
			}
		}

		public unsafe float ShadowFarDistance
		{
			// Compared against the native value, so an unchanged distance skips both the native
			// call and the event.
			get { return _SceneManager.getShadowFarDistance( (void*)realObject ); }
			set
			{
				if( value == ShadowFarDistance )
					return;
				_SceneManager.setShadowFarDistance( (void*)realObject, value );
				OnSetFogOrShadowSettings( false, false );
			}
		}

		public unsafe float ShadowTextureFadeStart
		{
			get { return shadowTextureFadeStart; }
			set
			{
				if( value == shadowTextureFadeStart )
					return;
				shadowTextureFadeStart = value;
				_SceneManager.setShadowTextureFadeStart( (void*)realObject, value );
				OnSetFogOrShadowSettings( false, false );
			}
		}

		/// <summary>
		/// The field is updated and the event raised with shadowTechniqueChanged true before the
		/// native technique is set, so handlers run while the native side still has the old
		/// technique.
		/// </summary>
		public unsafe ShadowTechniques ShadowTechnique
		{
			get { return shadowTechnique; }
			set
			{
				if( shadowTechnique == value )
					return;
				shadowTechnique = value;

				OnSetFogOrShadowSettings( false, true );

				_ShadowTechniques technique2;
				// All six shadow map levels map to one native type: integrated modulative when
				// depth shadow maps are supported, plain modulative otherwise.
				switch( shadowTechnique )
				{
				case ShadowTechniques.None:
					technique2 = _ShadowTechniques.SHADOWTYPE_NONE;
					break;

				case ShadowTechniques.ShadowmapLow:
				case ShadowTechniques.ShadowmapMedium:
				case ShadowTechniques.ShadowmapHigh:
				case ShadowTechniques.ShadowmapLowPSSM:
				case ShadowTechniques.ShadowmapMediumPSSM:
				case ShadowTechniques.ShadowmapHighPSSM:
					if( RenderSystem.Instance.IsDepthShadowmapSupported() )
						technique2 = _ShadowTechniques.SHADOWTYPE_TEXTURE_MODULATIVE_INTEGRATED;
					else
						technique2 = _ShadowTechniques.SHADOWTYPE_TEXTURE_MODULATIVE;
					break;

				case ShadowTechniques.Stencil:
					technique2 = _ShadowTechniques.SHADOWTYPE_STENCIL_ADDITIVE;
					break;

				default:
					// For an unknown value the field has already changed and the event has fired,
					// but the native technique and stencil materials are left untouched.
					Log.Fatal( "SceneManager.ShadowTechnique: Invalid value." );
					return;
				}

				_SceneManager.setShadowTechnique( (void*)realObject, technique2 );

				//update stencil shadow materials
				if( IsShadowTechniqueStencilBased() )
				{
					// Ensures a stencil shadow material exists for each of the three light types,
					// named after the type; one is created and initialized only when missing, then
					// assigned.
					for( int nLightType = 0; nLightType < 3; nLightType++ )
					{
						RenderLightType lightType = (RenderLightType)nLightType;

						string materialName = string.Format( "__(system)StencilShadows_{0}Light", lightType );
						_StencilShadowsMaterial material = (_StencilShadowsMaterial)HighLevelMaterialManager.Instance.GetMaterialByName( materialName );
						if( material == null )
						{
							material = (_StencilShadowsMaterial)HighLevelMaterialManager.Instance.CreateMaterial( materialName, typeof( _StencilShadowsMaterial ).Name );
							material.LightType = lightType;
							material.UpdateBaseMaterial();
						}
						Instance.SetStencilShadowsMaterial( lightType, materialName );
					}
				}

				//pre calculate edge lists of static mesh objects
				if( IsShadowTechniqueStencilBased() )
				{
					// Edge lists are prepared only for static mesh objects that cast shadows, as
					// stencil shadow volumes are built from edges.
					foreach( StaticMeshObject item in staticMeshObjects )
					{
						if( item.CastShadows )
							item.PreCalculateEdgeList();
					}
				}
			}
		}

		public bool IsShadowTechniqueShadowmapBased()
		{
			// Relies on the shadow map values lying together in the enum, from ShadowmapLow
			// through ShadowmapHighPSSM.
			if( ShadowTechnique >= ShadowTechniques.ShadowmapLow && ShadowTechnique <= ShadowTechniques.ShadowmapHighPSSM )
				return true;
			return false;
		}

		public bool IsShadowTechniquePSSM()
		{
			if( ShadowTechnique == ShadowTechniques.ShadowmapLowPSSM )
				return true;
			if( ShadowTechnique == ShadowTechniques.ShadowmapMediumPSSM )
				return true;
			if( ShadowTechnique == ShadowTechniques.ShadowmapHighPSSM )
				return true;
			return false;
		}

		public bool IsShadowTechniqueStencilBased()
		{
			if( ShadowTechnique == ShadowTechniques.Stencil )
				return true;
			return false;
		}

		/// <summary>
		/// Sets whether we should render back faces of shadow casting geometry into shadow textures.
		/// </summary>
		public unsafe bool ShadowCasterRenderBackFaces
		{
			get { return _SceneManager.getShadowCasterRenderBackFaces( (void*)realObject ); }
			set { _SceneManager.setShadowCasterRenderBackFaces( (void*)realObject, value ); }
		}

		/// <summary>
		/// Sets whether or not shadows are taken into account in texture calculations.
		/// </summary>
		public unsafe bool ShadowTextureSelfShadow
		{
			get { return _SceneManager.getShadowTextureSelfShadow( (void*)realObject ); }
			set { _SceneManager.setShadowTextureSelfShadow( (void*)realObject, value ); }
		}

		/// <summary>
		/// Sets the default shadow caster material name to be used when rendering shadow textures for 
		/// the built-in texture based shadow techniques.
		/// </summary>
		public unsafe void SetShadowTextureDefaultCasterMaterialName( RenderLightType lightType, string name )
		{
			_SceneManager.setShadowTextureCasterMaterial( (void*)realObject, lightType, name );
		}

		/// <summary>
		/// Read-only; these values are changed together through SetShadowTextureSettings.
		/// </summary>
		public PixelFormat ShadowDirectionalLightTextureFormat
		{
			get { return shadowDirectionalLightTextureFormat; }
		}

		public int ShadowDirectionalLightTextureSize
		{
			get { return shadowDirectionalLightTextureSize; }
		}

		public int ShadowDirectionalLightMaxTextureCount
		{
			get { return shadowDirectionalLightMaxTextureCount; }
		}

		public int ShadowDirectionalLightSplitTextureCount
		{
			get { return shadowDirectionalLightSplitTextureCount; }
		}

		public float[] ShadowDirectionalLightSplitDistances
		{
			get { return shadowDirectionalLightSplitDistances; }
		}

		public PixelFormat ShadowSpotLightTextureFormat
		{
			get { return shadowSpotLightTextureFormat; }
		}

		public int ShadowSpotLightTextureSize
		{
			get { return shadowSpotLightTextureSize; }
		}

		public int ShadowSpotLightMaxTextureCount
		{
			get { return shadowSpotLightMaxTextureCount; }
		}

		public PixelFormat ShadowPointLightTextureFormat
		{
			get { return shadowPointLightTextureFormat; }
		}

		public int ShadowPointLightTextureSize
		{
			get { return shadowPointLightTextureSize; }
		}

		public int ShadowPointLightMaxTextureCount
		{
			get { return shadowPointLightMaxTextureCount; }
		}

		/// <summary>
		/// Caches every value for the getters, then passes them all to native code in one call and
		/// raises the settings event. The split distance array is stored by reference and must not
		/// be null, since its Length is read.
		/// </summary>
		public unsafe void SetShadowTextureSettings( PixelFormat shadowDirectionalLightTextureFormat,
			int shadowDirectionalLightTextureSize, int shadowDirectionalLightMaxTextureCount,
			int shadowDirectionalLightSplitTextureCount, float[] shadowDirectionalLightSplitDistances,
			PixelFormat shadowSpotLightTextureFormat, int shadowSpotLightTextureSize, int shadowSpotLightMaxTextureCount,
			PixelFormat shadowPointLightTextureFormat, int shadowPointLightTextureSize, int shadowPointLightMaxTextureCount )
		{
			this.shadowDirectionalLightTextureFormat = shadowDirectionalLightTextureFormat;
			this.shadowDirectionalLightTextureSize = shadowDirectionalLightTextureSize;
			this.shadowDirectionalLightMaxTextureCount = shadowDirectionalLightMaxTextureCount;
			this.shadowDirectionalLightSplitTextureCount = shadowDirectionalLightSplitTextureCount;
			this.shadowDirectionalLightSplitDistances = shadowDirectionalLightSplitDistances;
			this.shadowSpotLightTextureFormat = shadowSpotLightTextureFormat;
			this.shadowSpotLightTextureSize = shadowSpotLightTextureSize;
			this.shadowSpotLightMaxTextureCount = shadowSpotLightMaxTextureCount;
			this.shadowPointLightTextureFormat = shadowPointLightTextureFormat;
			this.shadowPointLightTextureSize = shadowPointLightTextureSize;
			this.shadowPointLightMaxTextureCount = shadowPointLightMaxTextureCount;

			// fixed pins the array so the native call gets a stable pointer; for an empty array
			// the pointer is null and the length passed is 0.
			fixed( float* pSplitDistances = shadowDirectionalLightSplitDistances )
			{
				_SceneManager.setShadowTextureSettings( (void*)realObject, shadowDirectionalLightTextureFormat,
					shadowDirectionalLightTextureSize, shadowDirectionalLightMaxTextureCount,
					shadowDirectionalLightSplitTextureCount, pSplitDistances, shadowDirectionalLightSplitDistances.Length,
					shadowSpotLightTextureFormat, shadowSpotLightTextureSize, shadowSpotLightMaxTextureCount,
					shadowPointLightTextureFormat, shadowPointLightTextureSize, shadowPointLightMaxTextureCount );
			}

			OnSetFogOrShadowSettings( false, false );
		}

		/// <summary>
		/// Always forwarded to native code, even when unchanged, and raises no settings event.
		/// </summary>
		public unsafe bool DrawShadowDebugging
		{
			get { return drawShadowDebugging; }
			set
			{
				drawShadowDebugging = value;
				_SceneManager.setDrawShadowDebugging( (void*)realObject, drawShadowDebugging );
			}
		}

		/// <summary>
		/// Directional lights read the pair for the given split index, while point and spot lights
		/// ignore it; any other light type yields 0 for both outputs.
		/// </summary>
		public void GetShadowLightBias( RenderLightType lightType, int directionalLightPSSMIndex, out float constant, out float slope )
		{
			Vec2 v = Vec2.Zero;
			switch( lightType )
			{
			case RenderLightType.Directional:
				v = shadowDirectionalLightAdvancedBiases[ directionalLightPSSMIndex ];
				break;

			case RenderLightType.Point:
				v = shadowPointLightAdvancedBias;
				break;

			case RenderLightType.Spot:
				v = shadowSpotLightAdvancedBias;
				break;
			}
			constant = v.X;
			slope = v.Y;
		}

		/// <summary>
		/// Stores the pair on the managed side, then forwards it with the index, which is passed
		/// even for point and spot lights.
		/// </summary>
		public unsafe void SetShadowLightBias( RenderLightType lightType, int directionalLightPSSMIndex, float constant, float slope )
		{
			Vec2 v = new Vec2( constant, slope );
			switch( lightType )
			{
			case RenderLightType.Directional:
				shadowDirectionalLightAdvancedBiases[ directionalLightPSSMIndex ] = v;
				break;

			case RenderLightType.Point:
				shadowPointLightAdvancedBias = v;
				break;

			case RenderLightType.Spot:
				shadowSpotLightAdvancedBias = v;
				break;
			}
			_SceneManager.setShadowLightBias( (void*)realObject, lightType, directionalLightPSSMIndex, constant, slope );
		}

		/// <summary>
		/// Indexed by the light type's integer value; a value outside 0 to 2 throws.
		/// </summary>
		public string GetStencilShadowsMaterial( RenderLightType lightType )
		{
			return stencilShadowsMaterials[ (int)lightType ];
		}

		public unsafe void SetStencilShadowsMaterial( RenderLightType lightType, string value )
		{
			stencilShadowsMaterials[ (int)lightType ] = value;
			_SceneManager.setStencilShadowsMaterial( (void*)realObject, lightType, value );
		}

		#endregion

		#region Fog

		/// <summary>
		/// Takes a snapshot of the five fog values, applies the new ones, and raises the settings
		/// event only if a value read back differs; fogModeChanged is true only when the mode
		/// itself changed. Because values are read back from native code, any adjustment made there
		/// is what gets compared.
		/// </summary>
		public unsafe void _SetFog( FogMode mode, ColorValue color, float expDensity, float linearStart, float linearEnd )
		{
			FogMode oldMode = GetFogMode();
			ColorValue oldColor = GetFogColor();
			float oldStart = GetFogStart();
			float oldEnd = GetFogEnd();
			float oldDensity = GetFogDensity();

			_SceneManager.setFog( (void*)realObject, mode, ref color, expDensity, linearStart, linearEnd );

			if( oldMode != GetFogMode() || oldColor != GetFogColor() || oldStart != GetFogStart() || oldEnd != GetFogEnd() || oldDensity != GetFogDensity() )
				OnSetFogOrShadowSettings( oldMode != GetFogMode(), false );
		}

		/// <summary>
		/// Sets mode None with white colour, density 0.001 and linear range 0 to 1, using the same
		/// change detection as _SetFog.
		/// </summary>
		public unsafe void _ResetFog()
		{
			FogMode oldMode = GetFogMode();
			ColorValue oldColor = GetFogColor();
			float oldStart = GetFogStart();
			float oldEnd = GetFogEnd();
			float oldDensity = GetFogDensity();

			ColorValue color = new ColorValue( 1, 1, 1 );
			_SceneManager.setFog( (void*)realObject, FogMode.None, ref color, 0.001f, 0, 1 );

			if( oldMode != GetFogMode() || oldColor != GetFogColor() || oldStart != GetFogStart() || oldEnd != GetFogEnd() || oldDensity != GetFogDensity() )
				OnSetFogOrShadowSettings( oldMode != GetFogMode(), false );
		}

		public unsafe FogMode GetFogMode()
		{
			return _SceneManager.getFogMode( (void*)realObject );
		}

		public unsafe ColorValue GetFogColor()
		{
			// Dereferences the native memory that getFogColour returns.
			return *(ColorValue*)_SceneManager.getFogColour( (void*)realObject );
		}

		public unsafe float GetFogStart()
		{
			return _SceneManager.getFogStart( (void*)realObject );
		}

		public unsafe float GetFogEnd()
		{
			return _SceneManager.getFogEnd( (void*)realObject );
		}

		public unsafe float GetFogDensity()
		{
			return _SceneManager.getFogDensity( (void*)realObject );
		}

		#endregion

		#region Objects

		public ICollection<SceneNode> SceneNodes
		{
			get { return sceneNodes.AsReadOnly(); }
		}

		public ICollection<MovableObject> MovableObjects
		{
			get { return movableObjects.AsReadOnly(); }
		}

		public bool DrawModels
		{
			get { return drawModels; }
			set { drawModels = value; }
		}

		public bool DrawEffects
		{
			get { return drawEffects; }
			set { drawEffects = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public ICollection<SceneNode> _NoSceneManagementCullingSceneNodes
		{
			get { return noSceneManagementCullingSceneNodes.AsReadOnly(); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public ICollection<StaticMeshObject> _NoSceneManagementCullingStaticMeshObjects
		{
			get { return noSceneManagementCullingStaticMeshObjects.AsReadOnly(); }
		}

		public ICollection<StaticMeshObject> StaticMeshObjects
		{
			get { return staticMeshObjects.AsReadOnly(); }
		}

		/// <summary>
		/// Returns null when the native call returns null; the template name is kept by the
		/// wrapper.
		/// </summary>
		public unsafe ParticleSystem CreateParticleSystem( string templateName )
		{
			_ParticleSystem* particleSystem = (_ParticleSystem*)_SceneManager.createParticleSystem( (void*)realObject, templateName );
			if( particleSystem == null )
				return null;
			return new ParticleSystem( particleSystem, templateName );
		}

		public unsafe RibbonTrail CreateRibbonTrail()
		{
			_RibbonTrail* ribbonTrail = (_RibbonTrail*)_SceneManager.createRibbonTrail( (void*)realObject );
			if( ribbonTrail == null )
				return null;
			return new RibbonTrail( ribbonTrail );
		}

		public unsafe BillboardSet CreateBillboardSet( int poolSize )
		{
			_BillboardSet* billboardSet = (_BillboardSet*)_SceneManager.createBillboardSet( (void*)realObject, poolSize );
			if( billboardSet == null )
				return null;
			return new BillboardSet( billboardSet );
		}

		/// <summary>
		/// Finds the mesh by name, loading it if it is not present, and returns null when neither
		/// works. Native creation reports errors through an out string pointer; an error is only
		/// logged as a warning, and a null native object still yields null.
		/// </summary>
		public unsafe MeshObject CreateMeshObject( string meshName )
		{
			Mesh mesh = MeshManager.Instance.GetByName( meshName );
			if( mesh == null )
				mesh = MeshManager.Instance.Load( meshName );
			if( mesh == null )
				return null;

			IntPtr errorPointer;
			_MeshObject* meshObject = (_MeshObject*)_SceneManager.createEntity( (void*)realObject, meshName, out errorPointer );
			string error = _NativeUtils.GetOutString( errorPointer );
			if( error != null )
				Log.Warning( string.Format( "SceneManager: Mesh object creation failed \"{0}\" ({1}).", error, meshName ) );

			if( meshObject == null )
				return null;
			return new MeshObject( meshObject, mesh );
		}

		/// <summary>
		/// Cleared bounds are reported through Log.Fatal; the object is built by its managed
		/// constructor with every argument passed through.
		/// </summary>
		public StaticMeshObject CreateStaticMeshObject( Bounds worldBounds, Vec3 position, Quat rotation, Vec3 scale,
			bool allowSceneManagementCulling, Material material, VertexData vertexData, IndexData indexData,
			bool needDisposeVertexIndexData, IntPtr precalculatedEdgeList )
		{
			if( worldBounds.IsCleared() )
				Log.Fatal( "SceneManager: CreateStaticMeshObject: Invalid bounds." );

			return new StaticMeshObject( worldBounds, position, rotation, scale, allowSceneManagementCulling, material,
				vertexData, indexData, needDisposeVertexIndexData, precalculatedEdgeList );
		}

		/// <summary>
		/// Overload without a precalculated edge list; it passes IntPtr.Zero.
		/// </summary>
		public StaticMeshObject CreateStaticMeshObject( Bounds worldBounds, Vec3 position, Quat rotation, Vec3 scale,
			bool allowSceneManagementCulling, Material material, VertexData vertexData, IndexData indexData,
			bool needDisposeVertexIndexData )
		{
			return CreateStaticMeshObject( worldBounds, position, rotation, scale, allowSceneManagementCulling, material,
				vertexData, indexData, needDisposeVertexIndexData, IntPtr.Zero );
		}

		/// <summary>
		/// The native object is created against the root rather than this scene manager.
		/// </summary>
		public unsafe DummyMovableObject CreateDummyMovableObject()
		{
			return new DummyMovableObject( (_DummyMovableObject*)_DummyMovableObject.New( (void*)RendererWorld.realRoot ) );
		}

		/// <summary>
		/// Reads the native list of particle systems whose bounds changed, updates the bounds of
		/// each one's parent scene node, and then clears the native list. Each reported pointer
		/// must be a key of particleSystems, otherwise the lookup throws KeyNotFoundException.
		/// </summary>
		internal unsafe void UpdateParticleSystemsBounds()
		{
			int count = _SceneManager.getParticleSystemsBoundsUpdatedCount( (void*)realObject );
			// Grows to exactly the count when too small; for example, 40 updated systems replace
			// the 32-slot buffer with a 40-slot one.
			if( particleSystemsBoundsUpdatedBuffer.Length < count )
				particleSystemsBoundsUpdatedBuffer = new IntPtr[ count ];

			// Pinned only while native code writes the pointers into it.
			fixed( IntPtr* pBuffer = particleSystemsBoundsUpdatedBuffer )
			{
				_SceneManager.getParticleSystemsBoundsUpdated( (void*)realObject, (void*)pBuffer );
			}

			for( int n = 0; n < count; n++ )
			{
				IntPtr pointer = particleSystemsBoundsUpdatedBuffer[ n ];
				ParticleSystem particleSystem = particleSystems[ pointer ];
				if( particleSystem.ParentSceneNode != null )
					particleSystem.ParentSceneNode.UpdateBounds();
			}

			// Cleared so the same systems are not reported again on the next call.
			_SceneManager.clearParticleSystemsBoundsUpdated( (void*)realObject );
		}

		#endregion

		#region Scene Graph

		public OctreeContainer SceneGraph
		{
			get { return sceneGraph; }
		}

		public List<SceneGraphObjectData> SceneGraphObjects
		{
			get { return sceneGraphObjects; }
		}

		/// <summary>
		/// Bit 0 selects scene nodes and bit 1 static mesh objects; both true give mask 3, and both
		/// false give 0.
		/// </summary>
		static uint GetSceneGraphGroupMask( bool getSceneNodes, bool getStaticMeshObjects )
		{
			uint mask = 0;
			if( getSceneNodes )
				mask |= 1;
			if( getStaticMeshObjects )
				mask |= 2;
			return mask;
		}

		object GetSceneGraphObject( int index )
		{
			SceneGraphObjectData data = sceneGraphObjects[ index ];
			if( data.SceneNode != null )
				return data.SceneNode;
			return data.StaticMeshObject;
		}

		/// <summary>
		/// Calls the callback once per index, in the order the octree returned them.
		/// </summary>
		void InvokeGetSceneObjectsCallback( int[] indices, GetSceneObjectsDelegate callback )
		{
			for( int n = 0; n < indices.Length; n++ )
				callback( GetSceneGraphObject( indices[ n ] ) );
		}

		object[] GetSceneGraphObjects( int[] indices )
		{
			object[] result = new object[ indices.Length ];
			for( int n = 0; n < result.Length; n++ )
				result[ n ] = GetSceneGraphObject( indices[ n ] );
			return result;
		}

		/// <summary>
		/// Each shape has a callback form and an array form; both build the group mask, ask the
		/// octree for indices and resolve them through sceneGraphObjects.
		/// </summary>
		public void GetSceneObjects( Bounds bounds, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( bounds, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Bounds bounds, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( bounds, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		public void GetSceneObjects( Sphere sphere, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( sphere, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Sphere sphere, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( sphere, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		public void GetSceneObjects( Box box, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( box, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Box box, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( box, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		public void GetSceneObjects( Plane[] planes, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( planes, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Plane[] planes, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( planes, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		public void GetSceneObjects( Plane[] planes, Bounds bounds, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( planes, bounds, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Plane[] planes, Bounds bounds, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( planes, bounds, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		public void GetSceneObjects( Frustum frustum, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsDelegate callback )
		{
			int[] indices = sceneGraph.GetObjects( frustum, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			InvokeGetSceneObjectsCallback( indices, callback );
		}

		public object[] GetSceneObjects( Frustum frustum, bool getSceneNodes, bool getStaticMeshObjects )
		{
			int[] indices = sceneGraph.GetObjects( frustum, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			return GetSceneGraphObjects( indices );
		}

		/// <summary>
		/// Each hit carries a normalized distance; a callback returning false stops the walk and
		/// makes the method return false. It returns true after visiting every hit, including when
		/// there are none.
		/// </summary>
		public bool GetSceneObjects( Ray ray, bool getSceneNodes, bool getStaticMeshObjects, GetSceneObjectsRayDelegate callback )
		{
			OctreeContainer.GetObjectsRayOutputData[] items = sceneGraph.GetObjects( ray, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			for( int n = 0; n < items.Length; n++ )
			{
				object obj = GetSceneGraphObject( items[ n ].ObjectIndex );
				if( !callback( obj, items[ n ].DistanceNormalized ) )
					return false;
			}
			return true;
		}

		/// <summary>
		/// Pairs each hit object with its normalized distance, in the order the octree returned
		/// them.
		/// </summary>
		public Pair<object, float>[] GetSceneObjects( Ray ray, bool getSceneNodes, bool getStaticMeshObjects )
		{
			OctreeContainer.GetObjectsRayOutputData[] items = sceneGraph.GetObjects( ray, GetSceneGraphGroupMask( getSceneNodes, getStaticMeshObjects ) );
			Pair<object, float>[] result = new Pair<object, float>[ items.Length ];
			for( int n = 0; n < result.Length; n++ )
			{
				object obj = GetSceneGraphObject( items[ n ].ObjectIndex );
				result[ n ] = new Pair<object, float>( obj, items[ n ].DistanceNormalized );
			}
			return result;
		}

		#endregion

		#region Render Queue and Render System

		[EditorBrowsable( EditorBrowsableState.Never )]
		public _FindVisibleObjectsDelegate _FindVisibleObjects
		{
			get { return _findVisibleObjects; }
			set { _findVisibleObjects = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public _FindStencilShadowCastersForLightDelegate _FindStencilShadowCastersForLight
		{
			get { return _findStencilShadowCastersForLight; }
			set { _findStencilShadowCastersForLight = value; }
		}

		public bool EnableDynamicLighting
		{
			get { return enableDynamicLighting; }
			set { enableDynamicLighting = value; }
		}

		public bool Enable3DSceneRendering
		{
			get { return enable3DSceneRendering; }
			set { enable3DSceneRendering = value; }
		}

		/// <summary>
		/// Synchronized accessors lock on the instance, so concurrent subscribe and unsubscribe
		/// calls do not lose handlers.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public event RenderDelegate Render
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { _render += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { _render -= value; }
		}

		/// <summary>
		/// Maps the native current viewport to its wrapper; returns null when there is no current
		/// viewport or no wrapper is registered for it.
		/// </summary>
		public unsafe Viewport GetCurrentViewport()
		{
			_Viewport* viewport = (_Viewport*)_SceneManager.getCurrentViewport( (void*)realObject );
			if( viewport == null )
				return null;

			Viewport viewport2;
			if( !RendererWorld.Instance.viewports.TryGetValue( (IntPtr)viewport, out viewport2 ) )
				return null;
			return viewport2;
		}

		public Camera CurrentUpdatingCamera
		{
			get { return currentUpdatingCamera; }
		}

		internal unsafe _Pass* GetCurrentRenderPass()
		{
			return (_Pass*)_SceneManager.GetCurrentRenderPass( (void*)realObject );
		}

		internal unsafe void ResetCurrentRenderPass()
		{
			_SceneManager.ResetCurrentRenderPass( (void*)realObject );
		}

		/// <summary>
		/// Every light registered with RendererWorld, not only those affecting the current frustum.
		/// </summary>
		public ICollection<RenderLight> RenderLights
		{
			get { return RendererWorld.Instance.lights.Values; }
		}

		/// <summary>
		/// Builds the managed list of lights the native side reported for the current frustum;
		/// native lights without a wrapper are skipped, so the array may be shorter than the native
		/// count.
		/// </summary>
		public unsafe RenderLight[] _GetLightsAffectingFrustum()
		{
			int count = _SceneManager._getLightsAffectingFrustum_size( (void*)realObject );
			List<RenderLight> result = new List<RenderLight>( count );
			for( int n = 0; n < count; n++ )
			{
				void* lightPointer = _SceneManager._getLightsAffectingFrustum_item( (void*)realObject, n );
				RenderLight light;
				if( RendererWorld.Instance.lights.TryGetValue( (IntPtr)lightPointer, out light ) )
					result.Add( light );
			}
			return result.ToArray();
		}

		/// <summary>
		/// Native callback during scene graph update: forces solid polygon mode on the camera, then
		/// records its wrapper as currentUpdatingCamera. An unknown camera leaves the previous
		/// value in place.
		/// </summary>
		unsafe static void UpdateSceneGraphFromOgre( void* camera )
		{
			_Camera.setPolygonMode( camera, PolygonMode.Solid );

			Camera camera2 = null;
			RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 );
			if( camera2 == null )
				return;

			Instance.currentUpdatingCamera = camera2;
		}

		/// <summary>
		/// Native callback that fills the render queue for a camera. A camera without a wrapper is
		/// treated as a shadow map camera and gets a temporary wrapper that is disposed at the end.
		/// Order: Render event, sky box update, visible object search, screen GUI for the camera's
		/// viewport, then distortion.
		/// </summary>
		unsafe static void FindVisibleObjectsFromOgre( void* camera, bool onlyShadowCasters )
		{
			// Lights are marked dirty every time this runs, before any other work.
			_SceneManager._notifyLightsDirty( (void*)realObject );

			Camera camera2 = null;
			RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 );
			bool cameraIgnore = camera2 == null;

			if( cameraIgnore )
			{
				camera2 = new Camera( (_Camera*)camera, true );

				camera2.Purpose = Camera.Purposes.ShadowMap;
				camera2.AllowMapCompositorManager = false;

				// If this is the pending shadow camera, the temporary wrapper receives its light,
				// and the pending pair is cleared so it applies to one call only.
				if( (IntPtr)camera == (IntPtr)Instance.currentShadowCamera )
				{
					camera2.shadowMapLight = null;
					RendererWorld.Instance.lights.TryGetValue( (IntPtr)Instance.currentShadowLight, out camera2.shadowMapLight );
					Instance.currentShadowLight = null;
					Instance.currentShadowCamera = null;
				}
			}

			// The Render event fires only when both the manager and the camera allow 3D scene
			// rendering.
			if( Instance.enable3DSceneRendering && camera2.Enable3DSceneRendering && Instance._render != null )
				Instance._render( camera2, onlyShadowCasters );

			if( Instance.enable3DSceneRendering && camera2.Enable3DSceneRendering )
			{
				// Shadow map cameras do not move the sky box, so it stays centred on the view
				// camera.
				if( !camera2.IsForShadowMapGeneration() )
					Instance.UpdateSkyBoxNode( camera2 );

				//find visible objects
				if( Instance._FindVisibleObjects != null )
				{
					Instance._FindVisibleObjects( camera2, onlyShadowCasters );
				}
				else
				{
					// Without a hook, every visible scene node is added; the lights affecting the
					// frustum are fetched once and shared by all nodes, and the irradiance info
					// starts as a default struct passed by reference.
					_IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo = new _IrradianceVolumeCellLightsInfo();

					RenderLight[] affectingLights = Instance._GetLightsAffectingFrustum();
					foreach( SceneNode node in Instance.sceneNodes )
					{
						if( node.Visible )
							node._AddToCurrentRenderQueue( camera2, onlyShadowCasters, false, ref irradianceVolumeCellLightsInfo, affectingLights );
					}
				}
			}

			// GUI is skipped in shadow caster passes; a screen GUI renderer is queued only for the
			// camera of its own viewport.
			if( !onlyShadowCasters )
			{
				foreach( GuiRenderer queue in RendererWorld.Instance.guiRenderers )
				{
					if( queue.IsScreen && camera2 == queue.ViewportForScreenGuiRenderer.camera )
						queue._AddToRenderQueue( camera2, RenderQueueGroups.Main );
				}
			}

			//distortion
			{
				bool addDistortion;
				if( Instance.enable3DSceneRendering && camera2.Enable3DSceneRendering && !onlyShadowCasters )
				{
					addDistortion = true;

					// When a compositor chain target operation is active and its test for render
					// queue group 97 fails, distortion is not added.
					if( _SceneManager.checkActiveCompositorChainTargetOperation( (void*)realObject ) &&
						!_SceneManager.activeCompositorChainTargetOperationTestRenderQueueGroup( (void*)realObject, 97 ) )
						addDistortion = false;

					if( addDistortion )
						camera2.distortion.AddToRenderQueue();
				}

				// Set for every camera, including shadow map cameras and shadow caster passes.
				camera2.rawViewAdd = true;

				// The temporary wrapper is disposed last, after everything that used it.
				if( cameraIgnore )
					camera2.Dispose();
			}
		}

		/// <summary>
		/// Native callback that collects shadow casters for a light and camera; an unknown light or
		/// camera, or disabled 3D rendering, adds nothing. Candidates come from the hook or from
		/// every visible node and static mesh object. Each candidate node's movable objects, and
		/// each static mesh object, go to native code only if they cast shadows, are visible and
		/// are visible to this camera.
		/// </summary>
		unsafe static void FindShadowCastersForLightFromOgre( void* light, void* camera )
		{
			if( !Instance.enable3DSceneRendering )
				return;

			RenderLight light2;
			if( !RendererWorld.Instance.lights.TryGetValue( (IntPtr)light, out light2 ) )
				return;

			Camera camera2;
			if( !RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 ) )
				return;

			if( !camera2.Enable3DSceneRendering )
				return;

			List<SceneNode> outSceneNodes = new List<SceneNode>( 64 );
			List<StaticMeshObject> outStaticMeshObjects = new List<StaticMeshObject>( 64 );

			//find
			if( Instance._FindStencilShadowCastersForLight != null )
			{
				Instance._FindStencilShadowCastersForLight( light2, camera2, outSceneNodes, outStaticMeshObjects );
			}
			else
			{
				foreach( SceneNode node in Instance.sceneNodes )
				{
					if( node.Visible )
						outSceneNodes.Add( node );
				}

				foreach( StaticMeshObject obj in Instance.staticMeshObjects )
				{
					if( obj.Visible )
						outStaticMeshObjects.Add( obj );
				}
			}

			//add
			foreach( SceneNode sceneNode in outSceneNodes )
			{
				for( int n = 0; n < sceneNode.MovableObjects.Count; n++ )
				{
					MovableObject obj = sceneNode.MovableObjects[ n ];
					if( obj.CastShadows && obj.Visible && obj._IsVisible( camera2 ) )
						_SceneManager.findShadowCastersForLight_addMovableObject( (void*)realObject, (void*)obj.realObject );
				}
			}

			foreach( StaticMeshObject obj in outStaticMeshObjects )
			{
				if( obj.CastShadows && obj.Visible && obj._IsVisible( camera2 ) )
					_SceneManager.findShadowCastersForLight_addStaticMeshObject( (void*)realObject, (void*)obj.realObject );
			}
		}

		/// <summary>
		/// Native callback asking which lights affect a camera's frustum; the lights come from the
		/// low-level methods of RendererWorld, and each is added with its own AllowCastShadows
		/// flag. With dynamic lighting disabled, no lights are added at all.
		/// </summary>
		unsafe static void FindLightsAffectingFrustumFromOgre( void* camera )
		{
			if( !Instance.enable3DSceneRendering )
				return;

			Camera camera2;
			if( !RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 ) )
				return;

			if( !Instance.EnableDynamicLighting )
				return;

			if( !camera2.Enable3DSceneRendering )
				return;

			List<RenderingLowLevelMethods.LightItem> outList = new List<RenderingLowLevelMethods.LightItem>( 32 );
			RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetLightsForCamera( camera2, outList );
			foreach( RenderingLowLevelMethods.LightItem lightItem in outList )
				_SceneManager.findLightsAffectingFrustum_addLight( (void*)realObject, (void*)lightItem.Light.realObject, lightItem.AllowCastShadows );
		}

		/// <summary>
		/// Native callback per rendered object: looks up the current native pass and forwards the
		/// position to its Pass wrapper; passes without a wrapper are ignored.
		/// </summary>
		unsafe static void DoRenderObjectPassEventFromOgre( ref Vec3 position )
		{
			_Pass* pass = Instance.GetCurrentRenderPass();
			Pass pass2;
			if( Instance.passes.TryGetValue( (IntPtr)pass, out pass2 ) )
				pass2._OnRenderObject( ref position );
		}

		/// <summary>
		/// Before a viewport renders, applies its render target's scissor rectangle when that is
		/// enabled and records the fact for PostRenderVisibleObjectsFromOgre; the flag is reset
		/// first so state from a previous viewport does not carry over.
		/// </summary>
		unsafe static void PreRenderVisibleObjectsFromOgre( void* viewport )
		{
			Instance.scissorTestEnabled = false;

			_RenderTarget* target = (_RenderTarget*)_Viewport.getTarget( viewport );
			RenderTarget renderTarget;
			if( RendererWorld.Instance.renderTargets.TryGetValue( (IntPtr)target, out renderTarget ) && renderTarget.scissorTestEnabled )
			{
				RenderSystem.Instance.SetScissorTest( renderTarget.scissorRectangle );
				Instance.scissorTestEnabled = true;
			}
		}

		static void PostRenderVisibleObjectsFromOgre()
		{
			if( Instance.scissorTestEnabled )
				RenderSystem.Instance.ResetScissorTest();
		}

		/// <summary>
		/// Native callback that lets managed code set up one shadow map camera. Disabled 3D
		/// rendering sets overridden true without any setup, while an unknown camera or light
		/// leaves it unchanged. index is a split index for directional lights and a face index for
		/// point lights, 0 otherwise; index 2 on a point light gives face 2 and split 0.
		/// </summary>
		unsafe static void GetShadowmapCameraSetupFromOgre( void* camera, void* light, void* shadowmapCamera, int index, ref bool overridden )
		{
			if( !Instance.enable3DSceneRendering )
			{
				overridden = true;
				return;
			}

			Camera camera2;
			if( !RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 ) )
				return;

			if( !camera2.Enable3DSceneRendering )
			{
				overridden = true;
				return;
			}

			RenderLight light2;
			if( !RendererWorld.Instance.lights.TryGetValue( (IntPtr)light, out light2 ) )
				return;

			// Temporary wrapper around the native shadow map camera, disposed once the low-level
			// method returns.
			Camera shadowmapCamera2 = new Camera( (_Camera*)shadowmapCamera, true );
			shadowmapCamera2.Purpose = Camera.Purposes.ShadowMap;
			shadowmapCamera2.AllowMapCompositorManager = false;

			int splitTextureIndex = 0;
			int pointLightFaceIndex = 0;
			if( light2.Type == RenderLightType.Directional )
				splitTextureIndex = index;
			if( light2.Type == RenderLightType.Point )
				pointLightFaceIndex = index;

			RendererWorld.Instance.LowLevelMethods.OnGetShadowmapCameraSetup( camera2, light2, splitTextureIndex, pointLightFaceIndex, shadowmapCamera2, ref overridden );

			shadowmapCamera2.Dispose();
		}

		/// <summary>
		/// After the scene, draws every GUI renderer that has items: screen renderers only for
		/// their own viewport, non-screen renderers for every viewport. Because &amp;&amp; binds
		/// tighter than ||, the condition reads as (screen and own viewport) or not screen.
		/// </summary>
		unsafe static void RenderSceneAfterFromOgre( void* camera, void* viewport )
		{
			Camera camera2;
			if( !RendererWorld.Instance.cameras.TryGetValue( (IntPtr)camera, out camera2 ) )
				return;

			Viewport viewport2;
			if( !RendererWorld.Instance.viewports.TryGetValue( (IntPtr)viewport, out viewport2 ) )
				return;

			foreach( GuiRenderer renderer in RendererWorld.Instance.guiRenderers )
			{
				if( renderer.IsScreen && renderer.ViewportForScreenGuiRenderer == viewport2 || !renderer.IsScreen )
				{
					if( renderer._HasItemsToRender() )
						renderer._RenderItems();
				}
			}
		}

		/// <summary>
		/// Registered with native code but does no managed work.
		/// </summary>
		static void PrepareRenderQueueFromOgre()
		{
		}

		/// <summary>
		/// Forwards the camera pointer, purpose and two opaque parameters to RendererWorld
		/// statistics.
		/// </summary>
		unsafe static void BeginCameraStatisticsCountingFromOgre( void* camera, Camera.Purposes purpose, IntPtr parameter1, IntPtr parameter2 )
		{
			RendererWorld.Instance.statistics._BeginCameraStatisticsCounting( (IntPtr)camera, purpose, parameter1, parameter2 );
		}

		static void EndCameraStatisticsCountingFromOgre( int value1, int value2, int value3 )
		{
			RendererWorld.Instance.statistics._EndCameraStatisticsCounting( value1, value2, value3 );
		}

		#endregion

		#region Fog And Shadow Settings Changed Event Preventing

		[EditorBrowsable( EditorBrowsableState.Never )]
		public event FogAndShadowSettingsChangedDelegate FogAndShadowSettingsChanged
		{
			[MethodImpl( MethodImplOptions.Synchronized )]
			add { fogAndShadowSettingsChanged += value; }
			[MethodImpl( MethodImplOptions.Synchronized )]
			remove { fogAndShadowSettingsChanged -= value; }
		}

		/// <summary>
		/// Fires the event immediately or, while prevention is on, records a pending call and ORs
		/// in the flags; for example, a shadow colour change followed by a fog mode change yields
		/// one later call with (true, false).
		/// </summary>
		void OnSetFogOrShadowSettings( bool fogMode, bool shadowTechnique )
		{
			if( preventFogAndShadowSettingsChangedEvent )
			{
				FogAndShadowSettingsChanged2Call = true;
				if( fogMode )
					FogAndShadowSettingsChanged2Call_ParamFog = true;
				if( shadowTechnique )
					FogAndShadowSettingsChanged2Call_ParamShadow = true;
			}
			else
			{
				if( fogAndShadowSettingsChanged != null )
					fogAndShadowSettingsChanged( fogMode, shadowTechnique );
			}
		}

		/// <summary>
		/// Turning prevention off fires one merged event if anything was recorded and then clears
		/// the flags; turning it on only stores the value. A second call with false fires nothing.
		/// </summary>
		public void SetPreventFogAndShadowSettingsChangedEvent( bool value )
		{
			preventFogAndShadowSettingsChangedEvent = value;
			if( !preventFogAndShadowSettingsChangedEvent )
			{
				if( FogAndShadowSettingsChanged2Call )
				{
					if( fogAndShadowSettingsChanged != null )
						fogAndShadowSettingsChanged( FogAndShadowSettingsChanged2Call_ParamFog, FogAndShadowSettingsChanged2Call_ParamShadow );
					FogAndShadowSettingsChanged2Call = false;
					FogAndShadowSettingsChanged2Call_ParamFog = false;
					FogAndShadowSettingsChanged2Call_ParamShadow = false;
				}
			}
		}

		#endregion

		#region Cameras

		public ICollection<Camera> Cameras
		{
			get { return RendererWorld.Instance.cameras.Values; }
		}

		#endregion

		#region OverrideVisibleObjects

		public void SetOverrideVisibleObjects( OverrideVisibleObjectsClass overrideVisibleObjects )
		{
			this.overrideVisibleObjects = overrideVisibleObjects;
		}

		public void ResetOverrideVisibleObjects()
		{
			overrideVisibleObjects = null;
		}

		public OverrideVisibleObjectsClass OverrideVisibleObjects
		{
			get { return overrideVisibleObjects; }
		}

		/// <summary>
		/// Holds the arrays of static mesh objects, scene nodes and lights as given, without
		/// copying them; all three can be replaced through the properties.
		/// </summary>
		public class OverrideVisibleObjectsClass
		{
			StaticMeshObject[] staticMeshObjects;
			SceneNode[] sceneNodes;
			RenderLight[] lights;

			public OverrideVisibleObjectsClass( StaticMeshObject[] staticMeshObjects, SceneNode[] sceneNodes, RenderLight[] lights )
			{
				this.staticMeshObjects = staticMeshObjects;
				this.sceneNodes = sceneNodes;
				this.lights = lights;
			}

			public StaticMeshObject[] StaticMeshObjects { get { return staticMeshObjects; } set { staticMeshObjects = value; } }
			public SceneNode[] SceneNodes { get { return sceneNodes; } set { sceneNodes = value; } }
			public RenderLight[] Lights { get { return lights; } set { lights = value; } }
		}

		#endregion

		/// <summary>
		/// Entry of sceneGraphObjects; when SceneNode is null, GetSceneGraphObject returns
		/// StaticMeshObject instead.
		/// </summary>
		public struct SceneGraphObjectData
		{
			SceneNode sceneNode;
			StaticMeshObject staticMeshObject;

			internal SceneGraphObjectData( SceneNode sceneNode, StaticMeshObject staticMeshObject )
			{
				this.sceneNode = sceneNode;
				this.staticMeshObject = staticMeshObject;
			}

			public SceneNode SceneNode
			{
				get { return sceneNode; }
			}

			public StaticMeshObject StaticMeshObject
			{
				get { return staticMeshObject; }
			}
		}

		public delegate void FogAndShadowSettingsChangedDelegate( bool fogModeChanged, bool shadowTechniqueChanged );

		public delegate void GetSceneObjectsDelegate( object sceneObject );

		/// <summary>
		/// Receives each ray hit's normalized distance as scale; returning false stops the ray
		/// query.
		/// </summary>
		public delegate bool GetSceneObjectsRayDelegate( object sceneObject, float scale );

		public delegate void RenderDelegate( Camera camera, bool onlyShadowCasters );

		/// <summary>
		/// Member order matches the mask bits in GetSceneGraphGroupMask: scene nodes are bit 0 and
		/// static mesh objects bit 1.
		/// </summary>
		public enum SceneGraphGroups
		{
			SceneNode,
			StaticMeshObject,
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _FindStencilShadowCastersForLightDelegate( RenderLight light, Camera camera, List<SceneNode> outSceneNodes, List<StaticMeshObject> outStaticMeshObjects );

		/// <summary>
		/// Signature of the hook that replaces the default visible-object search in
		/// FindVisibleObjectsFromOgre.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _FindVisibleObjectsDelegate( Camera camera, bool onlyShadowCasters );
	}
}
