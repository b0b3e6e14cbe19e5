/*
 * Wraps a native scene manager and serves as the managed end of its rendering callbacks. The
 * constructor registers twelve managed callbacks with the native side. During each camera's
 * visible-object search it raises Render, moves the sky box to the camera, and queues visible
 * scene nodes through either a replaceable delegate or a default loop. It also answers the native
 * side's requests for shadow casters, lights and shadow-map cameras. The class owns sets of scene
 * nodes, movable objects and static meshes, plus a replaceable spatial scene graph used for region
 * and ray queries. Shadow and fog settings are passed to native code, and their change
 * notifications can be held back and merged while suppressed.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.CompilerServices;
using System.ComponentModel;
using Engine;
using Engine.Utils;
using Engine.FileSystem;
using Engine.MathEx;
using OgreInterop;
using OgreInterop2;

namespace Engine.Renderer
{
	/// <summary>
	/// A scene manager is the object responsible for rendering a scene.
	/// </summary>
	public sealed class SceneManager
	{
		/// <summary>
		/// Set by the constructor and cleared by Shutdown. The static native callbacks reach all
		/// instance state through Instance, so only one scene manager can take callbacks at a time.
		/// </summary>
		static SceneManager instance;
		/// <summary>
		/// Every native call in this class passes this pointer. Shutdown sets it to null only after
		/// the native manager is destroyed.
		/// </summary>
		internal static unsafe SceneManagerNative* nativeSceneManager;

		public delegate void GetSceneNodesDelegate( SceneNode sceneNode );
		public delegate bool GetSceneNodesRayDelegate( SceneNode sceneNode, float scale );
		public delegate void GetStaticMeshObjectsDelegate( StaticMeshObject staticMeshObject );
		public delegate bool GetStaticMeshObjectsRayDelegate( StaticMeshObject staticMeshObject, float scale );

		string[] skyBoxMaterialNames;//when cleared this field is null.
		/// <summary>
		/// The six sky box meshes and mesh objects share index n with skyBoxMaterialNames (faces
		/// Front, Back, Left, Right, Up, Down in that order). All three arrays are null while no
		/// sky box exists.
		/// </summary>
		Mesh[] skyBoxPlaneMeshes;
		MeshObject[] skyBoxPlaneMeshObjects;
		SceneNode skyBoxNode;
		/// <summary>
		/// The texture name and color scale are only stored and returned by the getters below.
		/// _ResetSkyBox restores them to "" and white.
		/// </summary>
		string skyBoxTextureName = "";
		ColorValue skyBoxColorScale = new ColorValue( 1, 1, 1 );

		//

		_SceneGraph sceneGraph;

		/// <summary>
		/// Prototype or delegate methods list FindVisibleObjects.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _FindVisibleObjectsDelegate( Camera camera, bool onlyShadowCasters );

		/// <summary>
		/// When non-null, SceneManager_findVisibleObjects calls this instead of its default loop.
		/// The default loop updates the scene graph and queues every visible scene node.
		/// </summary>
		_FindVisibleObjectsDelegate findVisibleObjects;

		/// <summary>
		/// Prototype or delegate methods list FindStencilShadowCastersForLight.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public delegate void _FindStencilShadowCastersForLightDelegate( RenderLight light, Camera camera, List<SceneNode> outSceneNodes, List<StaticMeshObject> outStaticMeshObjects );
		/// <summary>
		/// When set, this receives two empty lists to fill in place of the default gathering, which
		/// adds every visible node and static mesh. The per-object shadow filters in
		/// SceneManager_findShadowCastersForLight still apply to whatever it adds.
		/// </summary>
		_FindStencilShadowCastersForLightDelegate findStencilShadowCastersForLight;
		[EditorBrowsable( EditorBrowsableState.Never )]
		public _FindStencilShadowCastersForLightDelegate _FindStencilShadowCastersForLight
		{
			get { return findStencilShadowCastersForLight; }
			set { findStencilShadowCastersForLight = value; }
		}

		public delegate void FogAndShadowSettingsChangedDelegate( bool fogModeChanged, bool shadowTechniqueChanged );

		public delegate void RenderDelegate( Camera camera, bool onlyShadowCasters );

		#region Fields

		//native callbacks. kept here to prevent collection by the garbage collector.
		SceneManagerNative.updateSceneGraphFromOgreDelegate updateSceneGraphDelegate;
		SceneManagerNative.findVisibleObjectsFromOgreDelegate findVisibleObjectsDelegate;
		SceneManagerNative.doRenderObjectPassEventFromOgreDelegate doRenderObjectPassEventDelegate;
		SceneManagerNative.preRenderVisibleObjectsFromOgreDelegate preRenderVisibleObjectsDelegate;
		SceneManagerNative.postRenderVisibleObjectsFromOgreDelegate postRenderVisibleObjectsDelegate;
		SceneManagerNative.findShadowCastersForLightFromOgreDelegate findShadowCastersForLightDelegate;
		SceneManagerNative.findLightsAffectingFrustumFromOgreDelegate findLightsAffectingFrustumDelegate;
		SceneManagerNative.getShadowmapCameraSetupFromOgreDelegate getShadowmapCameraSetupDelegate;
		SceneManagerNative.renderSceneAfterFromOgreDelegate renderSceneAfterDelegate;
		SceneManagerNative.prepareRenderQueueFromOgreDelegate prepareRenderQueueDelegate;
		SceneManagerNative.beginCameraStatisticsCountingFromOgreDelegate beginCameraStatisticsCountingDelegate;
		SceneManagerNative.endCameraStatisticsCountingFromOgreDelegate endCameraStatisticsCountingDelegate;

		/// <summary>
		/// SceneManager_findVisibleObjects compares an unknown camera with shadowCameraPointer. On
		/// a match it gives the temporary camera the light found under shadowLightPointer. It then
		/// sets both pointers to null, so each pairing is used for one call only.
		/// </summary>
		internal unsafe Light2* shadowLightPointer;
		internal unsafe NativeCamera* shadowCameraPointer;

		/// <summary>
		/// Shutdown disposes the first element of each set until the set is empty. That loop ends
		/// only if disposing an object removes it from its set.
		/// </summary>
		internal Set<SceneNode> sceneNodeSet = new Set<SceneNode>( 256 );
		internal Set<MovableObject> movableObjectSet = new Set<MovableObject>( 256 );
		/// <summary>
		/// UpdateParticleSystemBounds looks up every pointer reported by native code with the
		/// indexer. A reported system that is missing here throws KeyNotFoundException.
		/// </summary>
		internal Dictionary<nint, ParticleSystem> particleSystemsByHandle = new Dictionary<nint, ParticleSystem>( 128 );

		bool drawModels = true;
		bool drawEffects = true;

		internal Set<SceneNode> noCullingSceneNodeSet = new Set<SceneNode>();

		internal Set<StaticMeshObject> staticMeshObjectSet = new Set<StaticMeshObject>( 128 );
		internal Set<StaticMeshObject> noCullingStaticMeshObjectSet = new Set<StaticMeshObject>();

		/// <summary>
		/// When false, SceneManager_findLightsAffectingFrustum returns before adding any light to
		/// the native list.
		/// </summary>
		bool enableDynamicLighting = true;
		/// <summary>
		/// When false, the Render event, sky box update, node queuing, shadow caster search, light
		/// search and shadow-map camera setup are all skipped. Screen GUI is still queued.
		/// </summary>
		bool enableFor3DSceneRendering = true;

		/// <summary>
		/// Nodes whose transform changed since the last visible-object search.
		/// _UpdateSceneNodesIntoObjectManager pushes their bounds into the scene graph. The list is
		/// emptied, and each node's isQueuedForTransformUpdate is reset, at the end of each search
		/// while 3D rendering is enabled.
		/// </summary>
		internal List<SceneNode> transformChangedSceneNodes = new List<SceneNode>( 64 );

		/// <summary>
		/// Maps a native pass pointer to its managed Pass, so SceneManager_doRenderObjectPassEvent
		/// can forward the per-object event. Passes not in this map are ignored.
		/// </summary>
		internal Dictionary<nint, Pass> passesByHandle = new Dictionary<nint, Pass>();

		/// <summary>
		/// Set by SceneManager_updateSceneGraph only for registered cameras. It keeps the last such
		/// camera until another one arrives.
		/// </summary>
		Camera currentUpdatingCamera;

		/// <summary>
		/// Set by the pre-render callback so that the post-render callback resets the scissor test
		/// only when it was turned on.
		/// </summary>
		bool scissorTestEnabled;

		/// <summary>
		/// A reusable buffer for particle system pointers. It grows to the reported count when that
		/// is larger than its length and never shrinks.
		/// </summary>
		IntPtr[] particleSystemPointers = new IntPtr[ 32 ];

		//

		float shadowTextureFadeStart = 0.9f;

		#endregion

		/// <summary>
		/// The static instance and native pointer are set before the callbacks are registered,
		/// because native code may call them right away and the callbacks read both.
		/// </summary>
		internal unsafe SceneManager( SceneManagerNative* nativeSceneManager )
		{
			instance = this;
			SceneManager.nativeSceneManager = nativeSceneManager;

			updateSceneGraphDelegate = new SceneManagerNative.updateSceneGraphFromOgreDelegate( SceneManager_updateSceneGraph );
			findVisibleObjectsDelegate = new SceneManagerNative.findVisibleObjectsFromOgreDelegate( SceneManager_findVisibleObjects );
			doRenderObjectPassEventDelegate = new SceneManagerNative.doRenderObjectPassEventFromOgreDelegate( SceneManager_doRenderObjectPassEvent );
			preRenderVisibleObjectsDelegate = new SceneManagerNative.preRenderVisibleObjectsFromOgreDelegate( SceneManager_preRenderVisibleObjects );
			postRenderVisibleObjectsDelegate = new SceneManagerNative.postRenderVisibleObjectsFromOgreDelegate( SceneManager_postRenderVisibleObjects );
			findShadowCastersForLightDelegate = new SceneManagerNative.findShadowCastersForLightFromOgreDelegate( SceneManager_findShadowCastersForLight );
			findLightsAffectingFrustumDelegate = new SceneManagerNative.findLightsAffectingFrustumFromOgreDelegate( SceneManager_findLightsAffectingFrustum );
			getShadowmapCameraSetupDelegate = new SceneManagerNative.getShadowmapCameraSetupFromOgreDelegate( SceneManager_getShadowmapCameraSetup );
			renderSceneAfterDelegate = new SceneManagerNative.renderSceneAfterFromOgreDelegate( SceneManager_renderSceneAfter );
			prepareRenderQueueDelegate = new SceneManagerNative.prepareRenderQueueFromOgreDelegate( SceneManager_prepareRenderQueue );
			beginCameraStatisticsCountingDelegate = new SceneManagerNative.beginCameraStatisticsCountingFromOgreDelegate( SceneManager_beginCameraStatisticsCounting );
			endCameraStatisticsCountingDelegate = new SceneManagerNative.endCameraStatisticsCountingFromOgreDelegate( SceneManager_endCameraStatisticsCounting );

			// From this call on, native code may invoke the managed callbacks. The delegate fields
			// keep them alive as long as this object lives.
			SceneManagerNative.setCallbackDelegates( SceneManager.nativeSceneManager, updateSceneGraphDelegate, findVisibleObjectsDelegate, doRenderObjectPassEventDelegate, preRenderVisibleObjectsDelegate, postRenderVisibleObjectsDelegate, findShadowCastersForLightDelegate, findLightsAffectingFrustumDelegate, getShadowmapCameraSetupDelegate, renderSceneAfterDelegate, prepareRenderQueueDelegate, beginCameraStatisticsCountingDelegate, endCameraStatisticsCountingDelegate );

			// Registers one native render queue group for each value of
			// InternalRenderQueueGroupID.
			foreach( InternalRenderQueueGroupID groupID in Enum.GetValues( typeof( InternalRenderQueueGroupID ) ) )
				RenderQueueNative.registerQueueGroup( (void*)RendererWorld.NativeRoot, groupID );

			// The static flag is set before the default octree graph is created.
			_SceneGraph.DynamicTree = true;
			sceneGraph = new OctreeSceneGraph();
		}

		/// <summary>
		/// Teardown runs in this order: sky box, then every movable object, then every scene node,
		/// then the native manager itself. The native pointer stays valid while the wrappers are
		/// disposed. A second call finds instance null and only suppresses finalization.
		/// </summary>
		internal unsafe void Shutdown()
		{
			if( instance != null )
			{
				_ResetSkyBox();

				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				//dispose movable objects
				while( movableObjectSet.Count != 0 )
				{
					// A new enumerator is made on each pass instead of iterating the set while
					// Dispose changes it.
					IEnumerator<MovableObject> enumerator = movableObjectSet.GetEnumerator();
					enumerator.MoveNext();
					enumerator.Current.Dispose();
				}

				while( sceneNodeSet.Count != 0 )
				{
					IEnumerator<SceneNode> enumerator = sceneNodeSet.GetEnumerator();
					enumerator.MoveNext();
					enumerator.Current.Dispose();
				}

				// Destroyed only after all managed wrappers are disposed. It is then nulled so
				// that later native calls cannot reuse it.
				NativeSceneManagerFactory.destroySceneManager( nativeSceneManager );
				nativeSceneManager = null;

				instance = null;
			}
			// Called whether or not the instance was still live.
			GC.SuppressFinalize( this );
		}

		public static SceneManager Instance
		{
			get { return instance; }
		}

		#region Sky box

		/// <summary>
		/// Replaces any current sky box and always returns true. materialNames must hold at least
		/// six entries, because indices 0 to 5 are read. It is cloned, so later changes by the
		/// caller have no effect. Each face is a 2 by 2 plane at distance 1 from the node origin,
		/// so the six faces enclose a cube with half-extent 1 that UpdateSkyBoxNode then scales.
		/// </summary>
		public bool _SetSkyBox( string[] materialNames, string textureName, ColorValue colorScale )
		{
			_ResetSkyBox();

			skyBoxMaterialNames = (string[])materialNames.Clone();
			skyBoxTextureName = textureName;
			skyBoxColorScale = colorScale;

			skyBoxPlaneMeshes = new Mesh[ 6 ];
			skyBoxPlaneMeshObjects = new MeshObject[ 6 ];
			for( int n = 0; n < 6; n++ )
			{
				Vec3 normal = Vec3.Zero;
				Vec3 up = Vec3.Zero;
				string text = null;

				// Each case gives a face normal and an up vector. Side faces use Z as up, and the
				// top and bottom faces use negative or positive X.
				switch( n )
				{
				case 0:
					normal = -Vec3.XAxis;
					up = Vec3.ZAxis;
					text = "Front";
					break;
				case 1:
					normal = Vec3.XAxis;
					up = Vec3.ZAxis;
					text = "Back";
					break;
				case 2:
					normal = -Vec3.YAxis;
					up = Vec3.ZAxis;
					text = "Left";
					break;
				case 3:
					normal = Vec3.YAxis;
					up = Vec3.ZAxis;
					text = "Right";
					break;
				case 4:
					normal = -Vec3.ZAxis;
					up = -Vec3.XAxis;
					text = "Up";
					break;
				case 5:
					normal = Vec3.ZAxis;
					up = Vec3.XAxis;
					text = "Down";
					break;
				}

				Plane plane = new Plane( normal, -1.0f );
				// GetUniqueName avoids clashing with meshes already registered under the base
				// name.
				string meshName = MeshManager.Instance.GetUniqueName( "_SkyBoxPlane_" + text );
				Mesh mesh = MeshManager.Instance.CreatePlane( meshName, plane, new Vec2( 2, 2 ), new Vec2i( 1, 1 ), false, 1, new Vec2( 1, 1 ), up );

				MeshObject meshObject = CreateMeshObject( mesh.Name );
				// The sky planes are drawn in the early sky queue, cast no shadows, and ignore the
				// frustum's global clip planes.
				meshObject.RenderQueueGroup = RenderQueueGroups.SkiesEarly;
				meshObject.CastShadows = false;
				meshObject.SetMaterialNameForAllSubObjects( skyBoxMaterialNames[ n ] );
				foreach( MeshObject.SubObject subObject in meshObject.SubObjects )
					subObject.AllowFrustumGlobalClipPlanes = false;
				meshObject.ThisIsSkyGeometry = true;

				skyBoxPlaneMeshes[ n ] = mesh;
				skyBoxPlaneMeshObjects[ n ] = meshObject;
			}

			// Culling is disabled for the node, so _UpdateSceneNodesIntoObjectManager never adds
			// it to the scene graph, and the sky box cannot be culled away.
			skyBoxNode = new SceneNode();
			skyBoxNode.AllowSceneManagementCulling = false;
			for( int n = 0; n < 6; n++ )
				skyBoxNode.Attach( skyBoxPlaneMeshObjects[ n ] );

			return true;
		}

		/// <summary>
		/// With no sky box, only the names, texture and color scale are reset. Otherwise each mesh
		/// object is detached and disposed, then the node, and the meshes last.
		/// </summary>
		public void _ResetSkyBox()
		{
			if( skyBoxNode != null )
			{
				foreach( MeshObject meshObject in skyBoxPlaneMeshObjects )
				{
					skyBoxNode.Detach( meshObject );
					meshObject.Dispose();
				}

				skyBoxNode.Dispose();

				foreach( Mesh mesh in skyBoxPlaneMeshes )
					mesh.Dispose();

				skyBoxPlaneMeshes = null;
				skyBoxPlaneMeshObjects = null;
				skyBoxNode = null;
			}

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
		/// Does nothing without a sky box. For a reflected camera the position is mirrored, so the
		/// box stays centered on the eye that is actually rendered.
		/// </summary>
		void UpdateSkyBoxNode( Camera camera )
		{
			if( skyBoxNode != null )
			{
				Vec3 position = camera.Position;
				if( camera.IsReflected() )
					position = camera.GetReflectionMatrix() * position;
				skyBoxNode.Position = position;

				// Example: near 0.1 and far 1000 give a scale of 500.05. The faces sit 500.05
				// units from the camera and the corners about 866, beyond the near plane and
				// inside the far plane.
				float scale = ( camera.NearClipDistance + camera.FarClipDistance ) / 2;
				skyBoxNode.Scale = new Vec3( scale, scale, scale );
			}
		}

		#endregion

		#region Properties

		/// <summary>
		/// Reads the native color directly through a pointer cast, and the setter writes it
		/// straight to native. Nothing is cached on the managed side.
		/// </summary>
		public unsafe ColorValue AmbientLight
		{
			get
			{
				return *(ColorValue*)SceneManagerNative.getAmbientLight( nativeSceneManager );
			}
			set
			{
				SceneManagerNative.setAmbientLight( nativeSceneManager, ref value );
			}
		}

		/// <summary>
		/// Passes the listener's native pointer to the native manager. RemoveRenderQueueListener
		/// must be given the same listener object.
		/// </summary>
		public unsafe void AddRenderQueueListener( RenderQueueListener listener )
		{
			SceneManagerNative.addRenderQueueListener( nativeSceneManager, (void*)listener.nativeListener );
		}

		public unsafe void RemoveRenderQueueListener( RenderQueueListener listener )
		{
			SceneManagerNative.removeRenderQueueListener( nativeSceneManager, (void*)listener.nativeListener );
		}

		/// <summary>
		/// Read-only views of the live sets. They change as objects are created and disposed.
		/// </summary>
		public ICollection<SceneNode> SceneNodes
		{
			get { return sceneNodeSet.AsReadOnly(); }
		}

		public ICollection<MovableObject> MovableObjects
		{
			get { return movableObjectSet.AsReadOnly(); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public _FindVisibleObjectsDelegate _FindVisibleObjects
		{
			get { return findVisibleObjects; }
			set { findVisibleObjects = value; }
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
			get { return noCullingSceneNodeSet.AsReadOnly(); }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public ICollection<StaticMeshObject> _NoSceneManagementCullingStaticMeshObjects
		{
			get { return noCullingStaticMeshObjectSet.AsReadOnly(); }
		}

		/// <summary>
		/// Enables or disables dynamic lighting.
		/// </summary>
		public bool EnableDynamicLighting
		{
			get { return enableDynamicLighting; }
			set { enableDynamicLighting = value; }
		}

		public bool Enable3DSceneRendering
		{
			get { return enableFor3DSceneRendering; }
			set { enableFor3DSceneRendering = value; }
		}

		public Camera CurrentUpdatingCamera
		{
			get { return currentUpdatingCamera; }
		}

		/// <summary>
		/// Live value collections from RendererWorld's lookup tables, not copies.
		/// </summary>
		public ICollection<RenderLight> RenderLights
		{
			get
			{
				return RendererWorld.Instance.nativeRenderLightByPointer.Values;
			}
		}

		public ICollection<Camera> Cameras
		{
			get
			{
				return RendererWorld.Instance.cameraByNativePointer.Values;
			}
		}

		#endregion

		#region Objects creation

		/// <summary>
		/// Returns null when native creation fails. The same applies to the other Create methods in
		/// this region.
		/// </summary>
		public unsafe RenderLight CreateLight()
		{
			Light2* nativeLight = (Light2*)SceneManagerNative.createLight( nativeSceneManager );
			if( nativeLight == null )
				return null;

			return new RenderLight( nativeLight );
		}

		/// <summary>
		/// Tries prefix plus 0, 1, 2 and so on, and returns the first name the native manager
		/// lacks. For example, with "Cam0" taken and "Cam1" free, "Cam" yields "Cam1".
		/// </summary>
		public unsafe string GetUniqueCameraName( string prefix )
		{
			int counter = 0;
			while( true )
			{
				string text = prefix + counter.ToString();

				if( !SceneManagerNative.hasCamera( nativeSceneManager, text ) )
					return text;

				counter++;
			}
		}

		/// <summary>
		/// A duplicate name is reported through Log.Fatal before native creation is attempted.
		/// </summary>
		public unsafe Camera CreateCamera( string name )
		{
			if( SceneManagerNative.hasCamera( nativeSceneManager, name ) )
				Log.Fatal( "Unable to create camera. Camera with name \"{0}\" already exists.", name );

			NativeCamera* nativeCamera = (NativeCamera*)SceneManagerNative.createCamera( nativeSceneManager, name );
			if( nativeCamera == null )
				return null;

			return new Camera( nativeCamera, false );
		}

		public unsafe ParticleSystem CreateParticleSystem( string templateName )
		{
			ParticleSystemNative* nativeParticleSystem = (ParticleSystemNative*)SceneManagerNative.createParticleSystem( nativeSceneManager, templateName );
			if( nativeParticleSystem == null )
				return null;

			return new ParticleSystem( nativeParticleSystem, templateName );
		}

		public unsafe RibbonTrail CreateRibbonTrail()
		{
			NativeRibbonTrail* nativeRibbonTrail = (NativeRibbonTrail*)SceneManagerNative.createRibbonTrail( nativeSceneManager );
			if( nativeRibbonTrail == null )
				return null;

			return new RibbonTrail( nativeRibbonTrail );
		}

		public unsafe BillboardSet CreateBillboardSet( int poolSize )
		{
			BillboardSetNative* nativeBillboardSet = (BillboardSetNative*)SceneManagerNative.createBillboardSet( nativeSceneManager, poolSize );
			if( nativeBillboardSet == null )
				return null;

			return new BillboardSet( nativeBillboardSet );
		}

		/// <summary>
		/// Looks the mesh up by name and loads it if absent, returning null if both fail. A native
		/// error text is logged as a warning, but only a null entity makes the result null.
		/// </summary>
		public unsafe MeshObject CreateMeshObject( string meshName )
		{
			Mesh mesh = MeshManager.Instance.GetByName( meshName );
			if( mesh == null )
				mesh = MeshManager.Instance.Load( meshName );
			if( mesh == null )
				return null;

			EntityInterop* nativeEntity = null;

			IntPtr errorPointer;
			nativeEntity = (EntityInterop*)SceneManagerNative.createEntity( nativeSceneManager, meshName, out errorPointer );
			string error = NativeBridge.ReadOutString( errorPointer );
			if( error != null )
				Log.Warning( string.Format( "SceneManager: Mesh object creation failed \"{0}\" ({1}).", error, meshName ) );

			if( nativeEntity == null )
				return null;
			return new MeshObject( nativeEntity, mesh );
		}

		/// <summary>
		/// Bounds that are cleared are reported through Log.Fatal. The overload below passes
		/// IntPtr.Zero when no precalculated edge list exists.
		/// </summary>
		public StaticMeshObject CreateStaticMeshObject( Bounds worldBounds, Vec3 position, Quat rotation, Vec3 scale, Material material, VertexData vertexData, IndexData indexData, bool needDisposeVertexIndexData, IntPtr precalculatedEdgeList )
		{
			if( worldBounds.IsCleared() )
				Log.Fatal( "SceneManager: CreateStaticMeshObject: Invalid bounds." );

			return new StaticMeshObject( worldBounds, position, rotation, scale, material, vertexData, indexData, needDisposeVertexIndexData, precalculatedEdgeList );
		}

		public StaticMeshObject CreateStaticMeshObject( Bounds worldBounds, Vec3 position, Quat rotation, Vec3 scale, Material material, VertexData vertexData, IndexData indexData, bool needDisposeVertexIndexData )
		{
			return CreateStaticMeshObject( worldBounds, position, rotation, scale, material, vertexData, indexData, needDisposeVertexIndexData, IntPtr.Zero );
		}

		public ICollection<StaticMeshObject> StaticMeshObjects
		{
			get { return staticMeshObjectSet.AsReadOnly(); }
		}

		public unsafe DummyMovableObject CreateDummyMovableObject()
		{
			return new DummyMovableObject( (DummyMovableObjectInterop*)DummyMovableObjectInterop.New( (void*)RendererWorld.NativeRoot ) );
		}

		#endregion

		#region Native events

		/// <summary>
		/// Raised once per visible-object search while 3D rendering is enabled, before anything is
		/// queued. This includes shadow passes, where onlyShadowCasters is true.
		/// </summary>
		public event RenderDelegate Render;

		/// <summary>
		/// Resets the polygon mode to solid for every camera the native side updates, including
		/// unregistered ones. Only registered cameras become currentUpdatingCamera.
		/// </summary>
		static unsafe void SceneManager_updateSceneGraph( void* cameraPointer )
		{
			NativeCamera.setPolygonMode( cameraPointer, PolygonMode.Solid );

			//get by ptr
			Camera camera = null;
			RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)cameraPointer, out camera );
			if( camera == null )
				return;

			Instance.currentUpdatingCamera = camera;
		}

		/// <summary>
		/// Runs once per camera render or shadow pass. It marks lights dirty, resolves or wraps the
		/// camera, raises Render, refreshes the sky box, queues objects, clears the
		/// transform-changed list, queues screen GUI and debug geometry, and finally disposes any
		/// temporary camera.
		/// </summary>
		static unsafe void SceneManager_findVisibleObjects( void* cameraPointer, bool onlyShadowCasters )
		{
			SceneManagerNative._notifyLightsDirty( nativeSceneManager );

			//get by ptr
			Camera camera = null;
			RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)cameraPointer, out camera );
			// A pointer with no registered Camera is treated as a native-created shadow camera. It
			// gets a temporary wrapper with ShadowMap purpose that is disposed at the end of this
			// call.
			bool deleteCameraAtEnd = ( camera == null );
			if( deleteCameraAtEnd )
			{
				camera = new Camera( (NativeCamera*)cameraPointer, true );
				camera.Purpose = Camera.Purposes.ShadowMap;

				if( (IntPtr)cameraPointer == (IntPtr)Instance.shadowCameraPointer )
				{
					camera.shadowMapLight = null;

					// If the light is not registered, shadowMapLight stays null.
					RendererWorld.Instance.nativeRenderLightByPointer.TryGetValue( (IntPtr)Instance.shadowLightPointer, out camera.shadowMapLight );

					Instance.shadowLightPointer = null;
					Instance.shadowCameraPointer = null;
				}
			}

			//call events
			if( Instance.enableFor3DSceneRendering && Instance.Render != null )
				Instance.Render( camera, onlyShadowCasters );

			//FindVisibleObjects
			if( Instance.enableFor3DSceneRendering )
			{
				// Shadow-map cameras leave the sky box where the last normal camera put it.
				if( !camera.IsForShadowMapGeneration() )
					Instance.UpdateSkyBoxNode( camera );

				// The default path refreshes scene graph bounds first. It then fetches the frustum
				// lights once for this call and queues every visible node in sceneNodeSet, not
				// just the nodes a scene graph query would return.
				if( Instance._FindVisibleObjects != null )
				{
					//callback
					Instance._FindVisibleObjects( camera, onlyShadowCasters );
				}
				else
				{
					//update scene nodes AABBs
					Instance._UpdateSceneNodesIntoObjectManager();

					//default implementation
					_IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo = default( _IrradianceVolumeCellLightsInfo );

					RenderLight[] lightsAffectingFrustum = Instance._GetLightsAffectingFrustum();

					//render scene nodes
					foreach( SceneNode sceneNode in Instance.sceneNodeSet )
					{
						if( sceneNode.Visible )
							sceneNode._AddToCurrentRenderQueue( camera, onlyShadowCasters, false, ref irradianceVolumeCellLightsInfo, lightsAffectingFrustum );
					}
				}

				// This runs after either path, so each changed node is pushed into the scene graph
				// at most once per frame and can be queued again afterwards.
				foreach( SceneNode sceneNode in Instance.transformChangedSceneNodes )
					sceneNode.isQueuedForTransformUpdate = false;
				Instance.transformChangedSceneNodes.Clear();
			}

			//render gui
			if( !onlyShadowCasters )
			{
				// A screen GUI renderer is queued into the Main group only for the camera of its
				// own viewport, and never during shadow-only passes.
				foreach( GuiRenderer guiRenderer in RendererWorld.Instance.guiRenderers )
				{
					if( guiRenderer.IsScreen && camera == guiRenderer.ViewportForScreenGuiRenderer.camera )
						guiRenderer._AddToRenderQueue( camera, RenderQueueGroups.Main );
				}
			}

			if( Instance.enableFor3DSceneRendering && !onlyShadowCasters )
				camera.debugGeometry.AddRenderablesToRenderQueue();

			// Set from Purpose at the end, so shadow cameras created by the native side are
			// flagged too.
			camera.isShadowMapCamera = camera.Purpose == Camera.Purposes.ShadowMap;

			if( deleteCameraAtEnd )
				camera.Dispose();
		}

		/// <summary>
		/// The native side supplies the current pass pointer. The event reaches only passes
		/// registered in passesByHandle.
		/// </summary>
		static unsafe void SceneManager_doRenderObjectPassEvent( ref Vec3 position )
		{
			PassNative* nativePass = Instance.GetCurrentRenderPassPointer();
			Pass pass;
			if( Instance.passesByHandle.TryGetValue( (IntPtr)nativePass, out pass ) )
				pass.InvokeRenderObjectPass( ref position );
		}

		/// <summary>
		/// Turns the scissor test on only for registered render targets with useScissorTest set,
		/// using their stored rectangle.
		/// </summary>
		static unsafe void SceneManager_preRenderVisibleObjects( void* viewportPointer )
		{
			Instance.scissorTestEnabled = false;

			RenderTargetInterop* nativeRenderTarget = (RenderTargetInterop*)ViewportInterop.getTarget( viewportPointer );
			RenderTarget renderTarget;
			if( RendererWorld.Instance.renderTargetByNativePointer.TryGetValue( (IntPtr)nativeRenderTarget, out renderTarget ) && renderTarget.useScissorTest )
			{
				RenderSystem.Instance.SetScissorTest( renderTarget.scissorRectangle );
				Instance.scissorTestEnabled = true;
			}
		}

		static void SceneManager_postRenderVisibleObjects()
		{
			if( Instance.scissorTestEnabled )
				RenderSystem.Instance.ResetScissorTest();
		}

		/// <summary>
		/// Returns with nothing added if 3D rendering is off or the light or camera is not
		/// registered. New lists are built on each call and then filtered into the native caster
		/// list.
		/// </summary>
		static unsafe void SceneManager_findShadowCastersForLight( void* lightPointer, void* shadowCameraPointer )
		{
			if( !Instance.enableFor3DSceneRendering )
				return;

			//get by ptr
			RenderLight light;
			if( !RendererWorld.Instance.nativeRenderLightByPointer.TryGetValue( (IntPtr)lightPointer, out light ) )
				return;
			Camera shadowCamera;
			if( !RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)shadowCameraPointer, out shadowCamera ) )
				return;

			//find scene nodes. can be overrided for scene BSP usage.
			List<SceneNode> findSceneNodes = new List<SceneNode>( 64 );
			List<StaticMeshObject> findStaticMeshObjects = new List<StaticMeshObject>( 64 );

			if( Instance._FindStencilShadowCastersForLight != null )
			{
				//callback
				Instance._FindStencilShadowCastersForLight( light, shadowCamera, findSceneNodes, findStaticMeshObjects );
			}
			else
			{
				//default implementation
				foreach( SceneNode sceneNode in Instance.sceneNodeSet )
				{
					if( sceneNode.Visible )
						findSceneNodes.Add( sceneNode );
				}
				foreach( StaticMeshObject staticMeshObject in Instance.staticMeshObjectSet )
				{
					if( staticMeshObject.Visible )
						findStaticMeshObjects.Add( staticMeshObject );
				}
			}

			//add found to the native collection
			foreach( SceneNode sceneNode in findSceneNodes )
			{
				for( int n = 0; n < sceneNode.MovableObjects.Count; n++ )
				{
					MovableObject movableObject = sceneNode.MovableObjects[ n ];

					// Each movable object on a found node is added only if it casts shadows, is
					// visible and lies within shadow rendering distance of this shadow camera.
					// Static meshes are filtered the same way below.
					if( movableObject.CastShadows && movableObject.Visible && movableObject.IsWithinShadowRenderingDistance( shadowCamera ) )
						SceneManagerNative.findShadowCastersForLight_addMovableObject( nativeSceneManager, (void*)movableObject.nativeHandle );
				}
			}
			foreach( StaticMeshObject staticMeshObject in findStaticMeshObjects )
			{
				if( staticMeshObject.CastShadows && staticMeshObject.Visible && staticMeshObject.IsWithinShadowDistance( shadowCamera ) )
					SceneManagerNative.findShadowCastersForLight_addStaticMeshObject( nativeSceneManager, (void*)staticMeshObject.nativeHandle );
			}
		}

		/// <summary>
		/// Lights are chosen by LowLevelMethods for this camera. Each is added to the native list
		/// with its own cast-shadows permission.
		/// </summary>
		static unsafe void SceneManager_findLightsAffectingFrustum( void* cameraPointer )
		{
			if( !Instance.enableFor3DSceneRendering )
				return;

			Camera camera;
			if( !RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)cameraPointer, out camera ) )
				return;

			if( !Instance.EnableDynamicLighting )
				return;

			List<RenderingLowLevelMethods.LightItem> lights = new List<RenderingLowLevelMethods.LightItem>( 32 );
			RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetLightsForCamera( camera, lights );

			foreach( RenderingLowLevelMethods.LightItem item in lights )
				SceneManagerNative.findLightsAffectingFrustum_addLight( nativeSceneManager, (void*)item.Light.nativeLight, item.AllowCastShadows );
		}

		static unsafe void SceneManager_getShadowmapCameraSetup( void* cameraPointer, void* shadowLightPointer, void* shadowCameraPointer, int pass, ref bool useDefaultCasterMaterials )
		{
			if( !Instance.enableFor3DSceneRendering )
				return;

			//get by ptr
			Camera camera;
			if( !RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)cameraPointer, out camera ) )
				return;
			RenderLight renderLight;
			if( !RendererWorld.Instance.nativeRenderLightByPointer.TryGetValue( (IntPtr)shadowLightPointer, out renderLight ) )
				return;

			Camera shadowCamera = new Camera( (NativeCamera*)shadowCameraPointer, true );
			shadowCamera.Purpose = Camera.Purposes.ShadowMap;

			// The native pass index is routed by light type. Directional lights get it as the PSSM
			// split, point lights get it as the shadow texture index, and spot lights get 0 for
			// both. For example, a directional light on pass 2 gives pssmPass 2 and
			// shadowTexturePass 0.
			int pssmPass = 0;
			int shadowTexturePass = 0;
			if( renderLight.Type == RenderLightType.Directional )
				pssmPass = pass;
			if( renderLight.Type == RenderLightType.Point )
				shadowTexturePass = pass;

			// The handler may change useDefaultCasterMaterials, which is passed back to native
			// code by reference. The temporary camera wrapper is disposed right after.
			RendererWorld.Instance.LowLevelMethods.OnGetShadowmapCameraSetup( camera, renderLight, pssmPass, shadowTexturePass, shadowCamera, ref useDefaultCasterMaterials );

			shadowCamera.Dispose();
		}

		static unsafe void SceneManager_renderSceneAfter( void* cameraPointer, void* viewportPointer )
		{
			Camera camera;
			if( !RendererWorld.Instance.cameraByNativePointer.TryGetValue( (IntPtr)cameraPointer, out camera ) )
				return;

			Viewport viewport;
			if( !RendererWorld.Instance.viewportByNativePointer.TryGetValue( (IntPtr)viewportPointer, out viewport ) )
				return;

			foreach( GuiRenderer guiRenderer in RendererWorld.Instance.guiRenderers )
			{
				// Flushes pending items from every non-screen GUI renderer, and from screen
				// renderers that belong to this viewport.
				if( ( guiRenderer.IsScreen && guiRenderer.ViewportForScreenGuiRenderer == viewport ) || !guiRenderer.IsScreen )
				{
					if( guiRenderer.HasPendingItems() )
						guiRenderer.FlushItems();
				}
			}
		}

		static void SceneManager_prepareRenderQueue()
		{
		}

		/// <summary>
		/// Both statistics callbacks forward their arguments unchanged to the per-frame statistics
		/// object.
		/// </summary>
		static unsafe void SceneManager_beginCameraStatisticsCounting( void* cameraPointer, Camera.Purposes purpose, nint parameter1, nint parameter2 )
		{
			RendererWorld.Instance.perFrameStatistics.BeginCamera( (IntPtr)cameraPointer, purpose, parameter1, parameter2 );
		}

		static void SceneManager_endCameraStatisticsCounting( int value1, int value2, int value3 )
		{
			RendererWorld.Instance.perFrameStatistics.EndCamera( value1, value2, value3 );
		}

		#endregion

		#region Particle system bounds

		/// <summary>
		/// Gets the native list of particle systems whose bounds changed, forces a transform update
		/// on each one's parent node, then empties the native list.
		/// </summary>
		internal unsafe void UpdateParticleSystemBounds()
		{
			// receive particles and update bounds
			int count = SceneManagerNative.getParticleSystemsBoundsUpdatedCount( nativeSceneManager );
			// Example: a count of 40 with a 32-entry buffer allocates 40 entries, and later counts
			// of 40 or fewer reuse that buffer.
			if( particleSystemPointers.Length < count )
				particleSystemPointers = new IntPtr[ count ];

			// The array is pinned so the garbage collector cannot move it while native code writes
			// the pointers.
			fixed( IntPtr* pointers = particleSystemPointers )
				SceneManagerNative.getParticleSystemsBoundsUpdated( nativeSceneManager, (void*)pointers );

			for( int n = 0; n < count; n++ )
			{
				IntPtr particleSystemPointer = particleSystemPointers[ n ];
				ParticleSystem particleSystem = particleSystemsByHandle[ particleSystemPointer ];

				if( particleSystem.ParentSceneNode != null )
					particleSystem.ParentSceneNode._SetForceUpdateTransform();
			}

			// Cleared so the next call reports only systems updated after this one.
			SceneManagerNative.clearParticleSystemsBoundsUpdated( nativeSceneManager );
		}

		#endregion

		#region SceneGraph Methods

		public _SceneGraph _SceneGraph
		{
			get { return sceneGraph; }
		}

		/// <summary>
		/// Nodes without a native handle and nodes with culling disabled are skipped. A node is
		/// added on first sight (not yet pushed) and updated in place afterwards.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe void _UpdateSceneNodesIntoObjectManager()
		{
			foreach( SceneNode sceneNode in transformChangedSceneNodes )
			{
				if( (IntPtr)sceneNode.nativeHandle != IntPtr.Zero && sceneNode.AllowSceneManagementCulling )
				{
					Bounds worldBounds;
					sceneNode.GetWorldBounds( out worldBounds );

					if( !sceneNode._SceneData.IsPushed )
						_SceneGraph.AddObject( sceneNode, worldBounds );
					else
						_SceneGraph.UpdateObject( sceneNode, worldBounds );
				}
			}
		}

		/// <summary>
		/// Meaningful only before the list is cleared at the end of a visible-object search.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public int _GetLastTransformChangedSceneNodeCount()
		{
			return transformChangedSceneNodes.Count;
		}

		public Bounds GetTotalObjectsBounds()
		{
			return sceneGraph.GetTotalObjectsBounds();
		}

		/// <summary>
		/// The region queries filter by object group in the scene graph, so each result can be cast
		/// to the requested type. The Ray forms pass the callback's bool back and return the
		/// graph's bool result.
		/// </summary>
		public void GetSceneNodes( Bounds bounds, GetSceneNodesDelegate callback )
		{
			_SceneGraph.GetObjects( ref bounds, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject )
			{
				callback( (SceneNode)sceneObject );
			} );
		}

		public void GetStaticMeshObjects( Bounds bounds, GetStaticMeshObjectsDelegate callback )
		{
			_SceneGraph.GetObjects( ref bounds, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject )
			{
				callback( (StaticMeshObject)sceneObject );
			} );
		}

		public void GetSceneNodes( Sphere sphere, GetSceneNodesDelegate callback )
		{
			_SceneGraph.GetObjects( ref sphere, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject )
			{
				callback( (SceneNode)sceneObject );
			} );
		}

		public void GetStaticMeshObjects( Sphere sphere, GetStaticMeshObjectsDelegate callback )
		{
			_SceneGraph.GetObjects( ref sphere, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject )
			{
				callback( (StaticMeshObject)sceneObject );
			} );
		}

		public void GetSceneNodes( Box box, GetSceneNodesDelegate callback )
		{
			_SceneGraph.GetObjects( ref box, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject )
			{
				callback( (SceneNode)sceneObject );
			} );
		}

		public void GetStaticMeshObjects( Box box, GetStaticMeshObjectsDelegate callback )
		{
			_SceneGraph.GetObjects( ref box, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject )
			{
				callback( (StaticMeshObject)sceneObject );
			} );
		}

		public void GetSceneNodes( Plane[] clipPlanes, GetSceneNodesDelegate callback )
		{
			_SceneGraph.GetObjects( clipPlanes, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject )
			{
				callback( (SceneNode)sceneObject );
			} );
		}

		public void GetStaticMeshObjects( Plane[] clipPlanes, GetStaticMeshObjectsDelegate callback )
		{
			_SceneGraph.GetObjects( clipPlanes, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject )
			{
				callback( (StaticMeshObject)sceneObject );
			} );
		}

		/// <summary>
		/// These two go through Instance rather than this object. That is the same object while
		/// only one scene manager exists.
		/// </summary>
		public void GetSceneNodes( Frustum frustum, bool accurateCheck, GetSceneNodesDelegate callback )
		{
			Instance._SceneGraph.GetObjects( ref frustum, accurateCheck, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject )
			{
				callback( (SceneNode)sceneObject );
			} );
		}

		public void GetStaticMeshObjects( Frustum frustum, bool accurateCheck, GetStaticMeshObjectsDelegate callback )
		{
			Instance._SceneGraph.GetObjects( ref frustum, accurateCheck, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject )
			{
				callback( (StaticMeshObject)sceneObject );
			} );
		}

		public bool GetSceneNodes( Ray ray, GetSceneNodesRayDelegate callback )
		{
			return _SceneGraph.GetObjects( ref ray, _SceneObjectGroups.SceneNode, delegate( _ISceneObject sceneObject, float scale )
			{
				return callback( (SceneNode)sceneObject, scale );
			} );
		}

		public bool GetStaticMeshObjects( Ray ray, GetStaticMeshObjectsRayDelegate callback )
		{
			return _SceneGraph.GetObjects( ref ray, _SceneObjectGroups.StaticMeshObject, delegate( _ISceneObject sceneObject, float scale )
			{
				return callback( (StaticMeshObject)sceneObject, scale );
			} );
		}

		/// <summary>
		/// Does nothing if the type is unchanged. Otherwise every object is moved into a new graph
		/// of the requested type.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _ChangeSceneGraphType( SceneGraphTypes type )
		{
			if( sceneGraph.Type == type )
				return;

			// Objects are copied out first, so the graph is not changed while it is being
			// enumerated.
			List<_ISceneObject> objects = new List<_ISceneObject>( 512 );
			sceneGraph.EnumerateAllObjects( delegate( _ISceneObject obj )
			{
				objects.Add( obj );
			} );

			foreach( _ISceneObject sceneObject in objects )
				sceneGraph.RemoveObject( sceneObject );

			// For an unknown type, Log.Fatal is called and sceneGraph is not replaced.
			switch( type )
			{
			case SceneGraphTypes.Simple:
				sceneGraph = new SimpleSceneGraph();
				break;
			case SceneGraphTypes.Quadtree:
				sceneGraph = new QuadtreeSceneGraph();
				break;
			case SceneGraphTypes.Octree:
				sceneGraph = new OctreeSceneGraph();
				break;
			default:
				Log.Fatal( "SceneManager._ChangeSceneGraphType: Unknown scene graph type." );
				break;
			}

			// Re-adds each object with the bounds it last stored, not with freshly computed
			// bounds.
			foreach( _ISceneObject sceneObject in objects )
				sceneGraph.AddObject( sceneObject, sceneObject._SceneData.currentBounds );
		}

		#endregion

		#region Viewport and render pass

		/// <summary>
		/// Returns null when there is no native viewport or it is not registered.
		/// </summary>
		public unsafe Viewport GetCurrentViewport()
		{
			ViewportInterop* nativeViewport = (ViewportInterop*)SceneManagerNative.getCurrentViewport( nativeSceneManager );
			if( nativeViewport == null )
				return null;

			Viewport viewport;
			if( !RendererWorld.Instance.viewportByNativePointer.TryGetValue( (IntPtr)nativeViewport, out viewport ) )
				return null;
			return viewport;
		}

		internal unsafe PassNative* GetCurrentRenderPassPointer()
		{
			return (PassNative*)SceneManagerNative.GetCurrentRenderPass( nativeSceneManager );
		}

		internal unsafe void ResetCurrentRenderPass()
		{
			SceneManagerNative.ResetCurrentRenderPass( nativeSceneManager );
		}

		#endregion

		#region Shadow textures

		/// <summary>
		/// The shadow texture settings below are read-only here and change only through
		/// SetShadowTextureSettings.
		/// </summary>
		PixelFormat shadowDirectionalLightTextureFormat = PixelFormat.X8R8G8B8;
		public PixelFormat ShadowDirectionalLightTextureFormat
		{
			get { return shadowDirectionalLightTextureFormat; }
		}

		int shadowDirectionalLightTextureSize = 512;
		public int ShadowDirectionalLightTextureSize
		{
			get { return shadowDirectionalLightTextureSize; }
		}

		int shadowDirectionalLightMaxTextureCount = 1;
		public int ShadowDirectionalLightMaxTextureCount
		{
			get { return shadowDirectionalLightMaxTextureCount; }
		}

		int shadowDirectionalLightSplitTextureCount = 1;
		public int ShadowDirectionalLightSplitTextureCount
		{
			get { return shadowDirectionalLightSplitTextureCount; }
		}

		/// <summary>
		/// Empty by default, meaning no split distances.
		/// </summary>
		float[] shadowDirectionalLightSplitDistances = new float[ 0 ];
		public float[] ShadowDirectionalLightSplitDistances
		{
			get { return shadowDirectionalLightSplitDistances; }
		}

		PixelFormat shadowSpotLightTextureFormat = PixelFormat.X8R8G8B8;
		public PixelFormat ShadowSpotLightTextureFormat
		{
			get { return shadowSpotLightTextureFormat; }
		}

		int shadowSpotLightTextureSize = 512;
		public int ShadowSpotLightTextureSize
		{
			get { return shadowSpotLightTextureSize; }
		}

		int shadowSpotLightMaxTextureCount = 1;
		public int ShadowSpotLightMaxTextureCount
		{
			get { return shadowSpotLightMaxTextureCount; }
		}

		PixelFormat shadowPointLightTextureFormat = PixelFormat.X8R8G8B8;
		public PixelFormat ShadowPointLightTextureFormat
		{
			get { return shadowPointLightTextureFormat; }
		}

		int shadowPointLightTextureSize = 256;
		public int ShadowPointLightTextureSize
		{
			get { return shadowPointLightTextureSize; }
		}

		int shadowPointLightMaxTextureCount = 1;
		public int ShadowPointLightMaxTextureCount
		{
			get { return shadowPointLightMaxTextureCount; }
		}

		/// <summary>
		/// Stores every value, then sends them all to native code in one call.
		/// shadowDirectionalLightSplitDistances must not be null, because its pinned pointer and
		/// Length are both passed. Afterwards a change notification is raised, or recorded while
		/// suppressed, with both flags false.
		/// </summary>
		public unsafe void SetShadowTextureSettings( PixelFormat shadowDirectionalLightTextureFormat, int shadowDirectionalLightTextureSize, int shadowDirectionalLightMaxTextureCount, int shadowDirectionalLightSplitTextureCount, float[] shadowDirectionalLightSplitDistances, PixelFormat shadowSpotLightTextureFormat, int shadowSpotLightTextureSize, int shadowSpotLightMaxTextureCount, PixelFormat shadowPointLightTextureFormat, int shadowPointLightTextureSize, int shadowPointLightMaxTextureCount )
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

			fixed( float* pD = shadowDirectionalLightSplitDistances )
			{
				SceneManagerNative.setShadowTextureSettings( nativeSceneManager, shadowDirectionalLightTextureFormat, shadowDirectionalLightTextureSize, shadowDirectionalLightMaxTextureCount, shadowDirectionalLightSplitTextureCount, pD, shadowDirectionalLightSplitDistances.Length, shadowSpotLightTextureFormat, shadowSpotLightTextureSize, shadowSpotLightMaxTextureCount, shadowPointLightTextureFormat, shadowPointLightTextureSize, shadowPointLightMaxTextureCount );
			}

			//fog and shadow settings changed event
			SetChangedFlagForFogAndShadowSettingsChangedEvent( false, false );
		}

		#endregion

		#region Lights and shadows

		/// <summary>
		/// Reads the native light list by size and index. Pointers with no registered RenderLight
		/// are skipped, so the array can be shorter than the native count.
		/// </summary>
		public unsafe RenderLight[] _GetLightsAffectingFrustum()
		{
			int count = SceneManagerNative._getLightsAffectingFrustum_size( nativeSceneManager );
			List<RenderLight> result = new List<RenderLight>( count );

			for( int n = 0; n < count; n++ )
			{
				void* pointer = SceneManagerNative._getLightsAffectingFrustum_item( nativeSceneManager, n );

				RenderLight renderLight;
				// A registered light is added once for each time it appears in the native list.
				if( RendererWorld.Instance.nativeRenderLightByPointer.TryGetValue( (IntPtr)pointer, out renderLight ) )
					result.Add( renderLight );
			}

			return result.ToArray();
		}

		bool drawShadowDebugging;
		/// <summary>
		/// The setter always forwards the value to native code, even when it is unchanged.
		/// </summary>
		public unsafe bool DrawShadowDebugging
		{
			get { return drawShadowDebugging; }
			set
			{
				drawShadowDebugging = value;

				SceneManagerNative.setDrawShadowDebugging( nativeSceneManager, drawShadowDebugging );
			}
		}

		Vec2 shadowOffsetPoint;
		Vec2 shadowOffsetSpot;
		/// <summary>
		/// Each bias is stored as X = constant and Y = slope. Directional biases hold one entry per
		/// PSSM index, 0 to 9; other indices throw IndexOutOfRangeException.
		/// </summary>
		Vec2[] shadowOffsetDirectional = new Vec2[ 10 ];

		/// <summary>
		/// The PSSM index is read only for directional lights. A light type not listed returns 0
		/// for both values.
		/// </summary>
		public void GetShadowLightBias( RenderLightType lightType, int directionalLightPSSMIndex, out float constant, out float slope )
		{
			Vec2 temp = Vec2.Zero;
			switch( lightType )
			{
			case RenderLightType.Directional:
				temp = shadowOffsetDirectional[ directionalLightPSSMIndex ];
				break;
			case RenderLightType.Point:
				temp = shadowOffsetPoint;
				break;
			case RenderLightType.Spot:
				temp = shadowOffsetSpot;
				break;
			}
			constant = temp.X;
			slope = temp.Y;
		}

		/// <summary>
		/// The cache keeps one value per point and spot type and one per directional split. Native
		/// code always receives all four arguments.
		/// </summary>
		public unsafe void SetShadowLightBias( RenderLightType lightType, int directionalLightPSSMIndex, float constant, float slope )
		{
			Vec2 offset = new Vec2( constant, slope );

			switch( lightType )
			{
			case RenderLightType.Directional:
				shadowOffsetDirectional[ directionalLightPSSMIndex ] = offset;
				break;
			case RenderLightType.Point:
				shadowOffsetPoint = offset;
				break;
			case RenderLightType.Spot:
				shadowOffsetSpot = offset;
				break;
			}

			SceneManagerNative.setShadowLightBias( nativeSceneManager, lightType, directionalLightPSSMIndex, constant, slope );
		}

		/// <summary>
		/// Indexed by (int)lightType, so the three entries correspond to light type values 0 to 2.
		/// The getter returns this cache and does not query native code.
		/// </summary>
		string[] stencilShadowsMaterials = new string[] { "", "", "" };

		public string GetStencilShadowsMaterial( RenderLightType lightType )
		{
			return stencilShadowsMaterials[ (int)lightType ];
		}

		public unsafe void SetStencilShadowsMaterial( RenderLightType lightType, string value )
		{
			stencilShadowsMaterials[ (int)lightType ] = value;
			SceneManagerNative.setStencilShadowsMaterial( nativeSceneManager, lightType, value );
		}

		/// <summary>
		/// An equal value changes nothing and raises no notification. Otherwise the native value is
		/// set before the field.
		/// </summary>
		public unsafe float ShadowTextureFadeStart
		{
			get { return shadowTextureFadeStart; }
			set
			{
				if( value == shadowTextureFadeStart )
					return;
				SceneManagerNative.setShadowTextureFadeStart( nativeSceneManager, value );
				shadowTextureFadeStart = value;
				SetChangedFlagForFogAndShadowSettingsChangedEvent( false, false );
			}
		}

		public unsafe void SetShadowTextureDefaultCasterMaterialName( RenderLightType lightType, string name )
		{
			SceneManagerNative.setShadowTextureCasterMaterial( nativeSceneManager, lightType, name );
		}

		/// <summary>
		/// Compares with the color currently read from native code, so repeating the same color
		/// raises no notification.
		/// </summary>
		public unsafe ColorValue ShadowColor
		{
			get
			{
				return *(ColorValue*)SceneManagerNative.getShadowColour( nativeSceneManager );
			}
			set
			{
				if( ShadowColor == value )
					return;

				SceneManagerNative.setShadowColour( nativeSceneManager, ref value );

				SetChangedFlagForFogAndShadowSettingsChangedEvent( false, false );
			}
		}

		public unsafe float ShadowFarDistance
		{
			get
			{
				return SceneManagerNative.getShadowFarDistance( nativeSceneManager );
			}
			set
			{
				if( value == ShadowFarDistance )
					return;
				SceneManagerNative.setShadowFarDistance( nativeSceneManager, value );
				SetChangedFlagForFogAndShadowSettingsChangedEvent( false, false );
			}
		}

		ShadowTechniques shadowTechnique;
		/// <summary>
		/// Reassigning the same technique does nothing. Otherwise the field is updated and a
		/// notification with shadowTechniqueChanged set to true is raised or recorded. Then the
		/// value is mapped to a native shadow type and, for stencil shadows, materials and edge
		/// lists are prepared.
		/// </summary>
		public unsafe ShadowTechniques ShadowTechnique
		{
			get { return shadowTechnique; }

			set
			{
				if( shadowTechnique == value )
					return;

				shadowTechnique = value;
				SetChangedFlagForFogAndShadowSettingsChangedEvent( false, true );

				//convert value
				NativeShadowType newValue;
				switch( shadowTechnique )
				{
				case ShadowTechniques.None:
					newValue = NativeShadowType.SHADOWTYPE_NONE;
					break;

				case ShadowTechniques.ShadowmapLow:
				case ShadowTechniques.ShadowmapMedium:
				case ShadowTechniques.ShadowmapHigh:
				case ShadowTechniques.ShadowmapLowPSSM:
				case ShadowTechniques.ShadowmapMediumPSSM:
				case ShadowTechniques.ShadowmapHighPSSM:
					// Depth support is checked when the technique is set. All six shadowmap
					// variants map to the integrated modulative type if depth is supported, and to
					// plain modulative otherwise.
					if( RenderSystem.Instance.IsDepthShadowmapSupported() )
						newValue = NativeShadowType.SHADOWTYPE_TEXTURE_MODULATIVE_INTEGRATED;
					else
						newValue = NativeShadowType.SHADOWTYPE_TEXTURE_MODULATIVE;
					break;

				case ShadowTechniques.Stencil:
					newValue = NativeShadowType.SHADOWTYPE_STENCIL_ADDITIVE;
					break;

				default:
					Log.Fatal( "SceneManager.ShadowTechnique: Invalid value." );
					return;
				}

				SceneManagerNative.setShadowTechnique( nativeSceneManager, newValue );

				// The loop casts 0, 1 and 2 to RenderLightType. For each type it finds a system
				// material, or creates it once, named with the light type's enum name, and
				// registers that material for the type.
				if( IsShadowTechniqueStencilBased() )
				{
					//configure shadows materials in the native core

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

				//reset precalculated edge list
				if( IsShadowTechniqueStencilBased() )
				{
					// Edge lists are recomputed only for static meshes that cast shadows.
					foreach( StaticMeshObject staticMesh in staticMeshObjectSet )
					{
						if( staticMesh.CastShadows )
							staticMesh.PreCalculateEdgeList();
					}
				}
			}
		}

		/// <summary>
		/// Relies on the enum order: every shadowmap technique must lie between ShadowmapLow and
		/// ShadowmapHighPSSM inclusive. A value inserted inside that range would count as shadowmap
		/// based.
		/// </summary>
		public bool IsShadowTechniqueShadowmapBased()
		{
			if( (int)ShadowTechnique >= (int)ShadowTechniques.ShadowmapLow &&
				(int)ShadowTechnique <= (int)ShadowTechniques.ShadowmapHighPSSM )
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
		/// These two properties pass straight through to native code and raise no change
		/// notification.
		/// </summary>
		public unsafe bool ShadowCasterRenderBackFaces
		{
			get
			{
				return SceneManagerNative.getShadowCasterRenderBackFaces( nativeSceneManager );
			}
			set
			{
				SceneManagerNative.setShadowCasterRenderBackFaces( nativeSceneManager, value );
			}
		}

		public unsafe bool ShadowTextureSelfShadow
		{
			get
			{
				return SceneManagerNative.getShadowTextureSelfShadow( nativeSceneManager );
			}
			set
			{
				SceneManagerNative.setShadowTextureSelfShadow( nativeSceneManager, value );
			}
		}

		#endregion

		#region Fog

		/// <summary>
		/// Reads the five fog values back from native code before and after the change. A
		/// notification is raised only if one of them differs, with fogModeChanged true only when
		/// the mode changed. Example: same mode with a new color gives (false, false).
		/// </summary>
		public unsafe void _SetFog( FogMode mode, ColorValue color, float expDensity, float linearStart, float linearEnd )
		{
			FogMode oldMode = GetFogMode();
			ColorValue oldColor = GetFogColor();
			float oldStart = GetFogStart();
			float oldEnd = GetFogEnd();
			float oldDensity = GetFogDensity();

			SceneManagerNative.setFog( nativeSceneManager, mode, ref color, expDensity, linearStart, linearEnd );

			if( oldMode != GetFogMode() || oldColor != GetFogColor() || oldStart != GetFogStart() || oldEnd != GetFogEnd() || oldDensity != GetFogDensity() )
				SetChangedFlagForFogAndShadowSettingsChangedEvent( oldMode != GetFogMode(), false );
		}

		/// <summary>
		/// Resets fog parameters.
		/// </summary>
		public unsafe void _ResetFog()
		{
			FogMode oldMode = GetFogMode();
			ColorValue oldColor = GetFogColor();
			float oldStart = GetFogStart();
			float oldEnd = GetFogEnd();
			float oldDensity = GetFogDensity();

			ColorValue white = new ColorValue( 1, 1, 1 );

			// The reset state is no fog, white, density 0.001, start 0 and end 1. The same
			// before-and-after comparison decides whether to notify.
			SceneManagerNative.setFog( nativeSceneManager, FogMode.None, ref white, 0.001f, 0.0f, 1.0f );

			if( oldMode != GetFogMode() || oldColor != GetFogColor() || oldStart != GetFogStart() || oldEnd != GetFogEnd() || oldDensity != GetFogDensity() )
				SetChangedFlagForFogAndShadowSettingsChangedEvent( oldMode != GetFogMode(), false );
		}

		public unsafe FogMode GetFogMode()
		{
			return SceneManagerNative.getFogMode( nativeSceneManager );
		}

		public unsafe ColorValue GetFogColor()
		{
			return *(ColorValue*)SceneManagerNative.getFogColour( nativeSceneManager );
		}

		public unsafe float GetFogStart()
		{
			return SceneManagerNative.getFogStart( nativeSceneManager );
		}

		public unsafe float GetFogEnd()
		{
			return SceneManagerNative.getFogEnd( nativeSceneManager );
		}

		public unsafe float GetFogDensity()
		{
			return SceneManagerNative.getFogDensity( nativeSceneManager );
		}

		//fog and shadow
		bool suppressFogAndShadowSettingsChangedEvent;
		/// <summary>
		/// Pending state collected while notifications are suppressed: whether any change happened
		/// and which of the two flags were set.
		/// </summary>
		bool fogAndShadowSettingsChanged;
		bool fogAndShadowSettingsChanged_FogModeChanged;
		bool fogAndShadowSettingsChanged_ShadowTechniqueChanged;
		public event FogAndShadowSettingsChangedDelegate FogAndShadowSettingsChanged;
		/// <summary>
		/// While suppressed, each call merges its flags into the pending state with OR. Otherwise
		/// the event is raised at once with this call's flags.
		/// </summary>
		void SetChangedFlagForFogAndShadowSettingsChangedEvent( bool fogModeChanged, bool shadowTechniqueChanged )
		{
			if( suppressFogAndShadowSettingsChangedEvent )
			{
				fogAndShadowSettingsChanged = true;
				if( fogModeChanged )
					fogAndShadowSettingsChanged_FogModeChanged = true;
				if( shadowTechniqueChanged )
					fogAndShadowSettingsChanged_ShadowTechniqueChanged = true;
			}
			else
			{
				if( FogAndShadowSettingsChanged != null )
					FogAndShadowSettingsChanged( fogModeChanged, shadowTechniqueChanged );
			}
		}

		/// <summary>
		/// Suppresses fog and shadow settings changed events. This events will be invoked after setting of the value to false.
		/// </summary>
		public void SetPreventFogAndShadowSettingsChangedEvent( bool value )
		{
			suppressFogAndShadowSettingsChangedEvent = value;

			// Turning suppression off raises one merged event if anything was recorded, then
			// clears the pending state. Example: a fog mode change and a technique change while
			// suppressed produce a single (true, true) event. Turning suppression on raises
			// nothing.
			if( !suppressFogAndShadowSettingsChangedEvent )
			{
				if( fogAndShadowSettingsChanged )
				{
					if( FogAndShadowSettingsChanged != null )
						FogAndShadowSettingsChanged( fogAndShadowSettingsChanged_FogModeChanged, fogAndShadowSettingsChanged_ShadowTechniqueChanged );

					fogAndShadowSettingsChanged = false;
					fogAndShadowSettingsChanged_FogModeChanged = false;
					fogAndShadowSettingsChanged_ShadowTechniqueChanged = false;
				}
			}
		}

		#endregion
	}
}
