/*
 * Wraps a render-object pointer created in the constructor and passes every setting change on to
 * it, while keeping a managed copy of each value so most getters never read back through the
 * pointer. The constructor builds a world matrix from position, rotation and scale, then registers
 * the object in SceneManager.allObjects. When culling is allowed, it also inserts the object's
 * bounds into the scene graph. Dispose undoes these registrations before deleting the pointer.
 * During drawing, _AddToCurrentRenderQueue filters by shadow casting, squared rendering distance
 * and the AddToRenderQueue event, then sets the affecting lights before queuing. SceneGraph_Add,
 * SceneGraph_Remove and SceneGraph_Update keep the bounds, the culling flag and the scene-graph
 * index in step.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using b;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// The type of object which represents the simple mesh.
	/// </summary>
	public sealed class StaticMeshObject : IDisposable
	{
		//renderObject
		internal unsafe C.CQ* pRenderObject;

		// common settings
		Bounds bounds;

		/// <summary>
		/// Buffers handed to the render object; an old buffer is disposed on replacement or in
		/// Dispose only when canDeleteVertexIndexData is true.
		/// </summary>
		VertexData vertexData;
		IndexData indexData;
		bool canDeleteVertexIndexData;

		//position, rotation, scale
		Vec3 position;
		/// <summary>
		/// Position, rotation and scale are set only at construction and read back through getters;
		/// UpdateBounds changes the bounds and the scene-graph entry but leaves these fields as
		/// they are.
		/// </summary>
		Quat rotation;
		Vec3 scale;

		Material material;
		Technique forceTechnique;

		///object no visible (for shadow visibility and etc.)
		bool visible = true;
		///groupDatas
		RenderQueueGroups renderQueueGroup = RenderQueueGroups.Main;
		///cast shadows ?
		bool castShadows;
		///sceneManagement culling
		bool allowSceneManagementCulling = true;
		///use static lighting (lightmaps) ?
		bool useStaticLighting;

		///<summary>
		///The custom data attached to the object.
		/// </summary>
		object userData;
		///<summary>
		///The attached data for internal engine use.
		/// </summary>
		object internalUserData;

		//per object settings
		PolygonMode polygonMode = PolygonMode.Solid;
		/// <summary>
		/// Slot in SceneManager.sceneGraphObjects and the scene graph; -1 means not registered,
		/// which SceneGraph_Add requires and SceneGraph_Remove restores.
		/// </summary>
		internal int sceneGraphIndex = -1;
		int transparentObjectSortPriority = 100;

		/// <summary>
		/// Zero disables distance culling. The squared copies are written only by the property
		/// setters, so each cull test compares squared distances without a square root; writing the
		/// plain fields directly would leave the squared values stale.
		/// </summary>
		float renderingDistance;
		float renderingDistanceSquared;
		float renderingDistanceForShadows;
		float renderingDistanceForShadowsSquared;

		/// <summary>
		/// Only stored and returned through _MapWalkGetSceneObjectsCounter; nothing else in the
		/// class reads it.
		/// </summary>
		int sceneManagementGetSceneObjectsCounter;
		bool allowHardwareInstancing = true;

		///////////////////////////////////////

		// used for internal engine initialization

		internal unsafe StaticMeshObject( Bounds bounds, Vec3 newPosition, Quat newRotation, Vec3 newScale, bool addToSceneManager,
			Material newMaterial, VertexData newVertexData, IndexData newIndexData, bool newCanDeleteVertexIndexData,
			IntPtr newEdgeList )
		{
			// allowSceneManagementCulling mirrors addToSceneManager so the property's later
			// toggles start from the actual registration state.
			position = newPosition;
			rotation = newRotation;
			scale = newScale;
			allowSceneManagementCulling = addToSceneManager;

			// The rotation is converted to Quat3 form for C.CQ.New, alongside the Matrix4 form of
			// the transform.
			Quat3 newRotation2;
			Quat3.FromQuat( ref newRotation, out newRotation2 );

			Mat4 transform;
			// The full matrix is built only when something differs from the defaults. For example,
			// position (0,0,0), identity rotation and scale (1,1,1) skip the multiply and use
			// Mat4.Identity; otherwise rotation times scale and the position go to the Mat4
			// constructor.
			if( newPosition != Vec3.Zero || newRotation != Quat.Identity || newScale != new Vec3( 1, 1, 1 ) )
				transform = new Mat4( rotation.ToMat3() * Mat3.FromScale(scale), newPosition );
			else
				transform = Mat4.Identity;

			Matrix4 transform2;
			Matrix4.FromMat4( ref transform, out transform2 );

			unsafe
			{
				// pRenderObject is assigned here and every later C.CQ call in this class passes
				// it, so nothing before this line may use it.
				pRenderObject = C.CQ.New( RendererWorld.pWorld, ref newPosition,
					ref newRotation2, ref transform2 );

				// An edge list is passed on only when a non-zero pointer is supplied.
				if( newEdgeList != IntPtr.Zero )
					C.CQ.SetEdgeList( pRenderObject, newEdgeList );
			}

			// These run after the pointer exists because each passes it on. Material goes through
			// the property, whose equality check means a null newMaterial matches the null field
			// and makes no call.
			SetBounds( ref bounds );
			Material = newMaterial;

			// Runs while canDeleteVertexIndexData is still false and both fields are null, so
			// nothing is disposed; the flag is set afterwards and governs only later replacements
			// and Dispose.
			SetVertexIndexData( newVertexData, newIndexData );
			canDeleteVertexIndexData = newCanDeleteVertexIndexData;

			// Every object joins allObjects, but only objects with culling allowed get a
			// scene-graph slot; the constructor never adds to targetToBeBuiltStaticMeshObjects,
			// only the AllowSceneManagementCulling setter does.
			SceneManager.Instance.allObjects.Add( this );
			if( addToSceneManager )
				SceneGraph_Add();
		}

		public unsafe void Dispose()
		{
			// A null pointer marks an already disposed object, so repeated calls skip the teardown
			// and only repeat GC.SuppressFinalize.
			if( pRenderObject != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				// Scene registrations are undone before the buffers and pointer go away. The
				// removal from targetToBeBuiltStaticMeshObjects runs whatever the culling flag is.
				SceneGraph_Remove();
				SceneManager.Instance.targetToBeBuiltStaticMeshObjects.Remove( this );

				// remove from mesh collection
				SceneManager.Instance.allObjects.Remove( this );

				// Assigning null to the backing delegate drops all handlers.
				AddToRenderQueue = null;

				// Passing nulls releases the current buffers, disposing them when
				// canDeleteVertexIndexData is true; it must precede C.CQ.Delete because it still
				// passes pRenderObject.
				SetVertexIndexData( null, null );

				C.CQ.Delete( pRenderObject );
				// Setting null turns later Dispose calls into no-ops and lets the setters that
				// test pRenderObject skip their calls.
				pRenderObject = null;
			}
			GC.SuppressFinalize( this );
		}

		public Bounds Bounds
		{
			get { return bounds; }
		}

		///<summary>
		///Calculates the squared distance from a bounding box. (Engine only internal usage.)
		/// </summary>
		static float CalculateSquaredDistanceFromBoundingBox( ref Bounds box, Vec3 point )
		{
			// Each axis adds the squared gap to the nearer face only when the point lies outside
			// the box on that axis, so a point inside gives 0. Example: box (0,0,0)-(2,2,2) and
			// point (5,1,-1): X adds 3*3=9, Y adds nothing, Z adds 1*1=1, result 10.
			float d = 0.0f;
			float f, g, h, i, j, k;

			if( point.X < box.Minimum.X )
			{
				f = ( box.Minimum.X - point.X ); d += f * f;
			}
			else if( point.X > box.Maximum.X )
			{
				g = ( point.X - box.Maximum.X ); d += g * g;
			}

			if( point.Y < box.Minimum.Y )
			{
				h = ( box.Minimum.Y - point.Y ); d += h * h;
			}
			else if( point.Y > box.Maximum.Y )
			{
				i = ( point.Y - box.Maximum.Y ); d += i * i;
			}

			if( point.Z < box.Minimum.Z )
			{
				j = ( box.Minimum.Z - point.Z ); d += j * j;
			}
			else if( point.Z > box.Maximum.Z )
			{
				k = ( point.Z - box.Maximum.Z ); d += k * k;
			}

			return d;
		}

		internal bool IsInRenderingDistance( Camera camera )
		{
			// Distance is measured to the nearest point of the bounds, not the centre, so a large
			// object stays in range while any part is close. Example: RenderingDistance 3 gives a
			// squared limit of 9, and a squared distance of 10 culls it.
			if( RenderingDistance != 0.0f )
			{
				float squaredDistance = CalculateSquaredDistanceFromBoundingBox(
					ref bounds, camera.DerivedPosition );
				if( squaredDistance > renderingDistanceSquared )
					return false;
			}

			return true;
		}

		internal bool IsInRenderingDistanceForShadows( Camera camera )
		{
			// Same test against the shadow limit; the caller passes the updating camera rather
			// than the shadow camera.
			if( RenderingDistanceForShadows != 0.0f )
			{
				float squaredDistance = CalculateSquaredDistanceFromBoundingBox(
					ref bounds, camera.DerivedPosition );
				if( squaredDistance > renderingDistanceForShadowsSquared )
					return false;
			}

			return true;
		}

		public unsafe bool _AddToCurrentRenderQueue( Camera camera, bool onlyShadowCasters,
			bool irradianceVolume, ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo,
			RenderLight[] affectingLights )
		{
			//cast shadow test
			if( onlyShadowCasters )
			{
				// Shadow-caster passes reject non-casters before any distance work.
				if( !CastShadows )
					return false;
			}

			//get current stage camera
			Camera currentStageCamera;
			// For shadow map generation, the distance test uses SceneManager.CurrentUpdatingCamera
			// and the shadow distance, so shadow culling follows that camera's position rather
			// than the camera rendering the map.
			if( camera.IsForShadowMapGeneration() )
			{
				currentStageCamera = SceneManager.Instance.CurrentUpdatingCamera;
				if( !IsInRenderingDistanceForShadows( currentStageCamera ) )
					return false;
			}
			else
			{
				if( !IsInRenderingDistance( camera ) )
					return false;
			}

			//add to queue
			bool allowRender = true;
			// Handlers may veto drawing by setting allowRender to false. Every handler shares the
			// same ref variable, so a later handler sees, and can overwrite, an earlier handler's
			// value.
			AddToRenderQueue?.Invoke( this, camera, ref allowRender );
			if( !allowRender )
				return false;

			// Lights are gathered only in a normal pass, and only when the material exists, isn't
			// disposed and reports that it uses lights; every other case passes a count of 0, so
			// no light array is handed on.
			if( !camera.IsForShadowMapGeneration() )
			{
				if( Material != null && !Material.IsDisposed() && Material._GetUsesLights() )
				{
					RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetAffectingLightsForObject(
						camera, affectingLights, this );
				}
				else
					SetAffectingLights( null, 0 );
			}
			else
			{
				//set affecting lights
				SetAffectingLights( null, 0 );
			}


			// The object is queued and the frame counter incremented only after every filter
			// passes; the true result tells the caller it was added.
			C.CQ.addToCurrentRenderQueue( pRenderObject, irradianceVolume, ref irradianceVolumeCellLightsInfo );

			RendererWorld.Instance.lastFrameInformation.IncrementSceneManagerAddedToRenderQueue();

			return true;
		}

		public VertexData VertexData
		{
			get { return vertexData; }
		}

		public IndexData IndexData
		{
			get { return indexData; }
		}

		///<summary>
		///Changes the vertex and index datas of this object.
		///</summary>
		///<remarks>
		///This method allows you to change the renderng data for an object
		///without having to recreate it from scratch.
		///This method will preserve the current material settings (although if you changed
		///the vertex format you might need to call SetCustomParameter because
		///the constant index of your parameter may have changed), and any parameters which
		///are specified in the object (again if using custom constants you may need
		///to refresh these from the Material).
		///</remarks>
		public unsafe void SetVertexIndexData( VertexData newVertexData, IndexData newIndexData )
		{
			// Reassigning the same pair returns at once, so nothing is disposed or passed on.
			if( vertexData == newVertexData && indexData == newIndexData )
				return;

			// Each buffer is replaced independently, so supplying only a new vertex buffer keeps
			// the old index buffer.
			if( vertexData != newVertexData )
			{
				if( canDeleteVertexIndexData && vertexData != null )
					vertexData.Dispose();
				vertexData = newVertexData;
			}
			if( indexData != newIndexData )
			{
				if( canDeleteVertexIndexData && indexData != null )
					indexData.Dispose();
				indexData = newIndexData;
			}

			// The render object always receives the current pair, with null for a missing buffer.
			C.CQ.SetVertexIndexData( pRenderObject,
				vertexData == null ? null : vertexData.data,
				indexData == null ? null : indexData.data );

			// The edge list is recomputed only with stencil-based shadows, shadow casting on and
			// both buffers present; CastShadows repeats this test when shadows are turned on
			// later.
			if( SceneManager.Instance.IsShadowTechniqueStencilBased() && CastShadows && vertexData != null && indexData != null )
				PreCalculateEdgeList();
		}

		public void UpdateBounds( Bounds worldBounds )
		{
			// Cleared bounds are reported through Log.Fatal before being stored.
			if( worldBounds.IsCleared() )
				Log.Fatal( "StaticMeshObject: UpdateBounds: Invalid bounds." );

			SetBounds( ref worldBounds );

			// The scene-graph entry is refreshed only while the object is registered.
			SceneGraph_Update();
		}

		public unsafe Material Material
		{
			get { return material; }
			set
			{
				if( material == value )
					return;

				material = value;

				// The field keeps even a disposed material, but the render object then gets
				// ResetMaterial instead of the material's pointer.
				if( material != null && !material.IsDisposed() )
					C.CQ.SetMaterial( pRenderObject, material.apMaterial );
				else
					C.CQ.ResetMaterial( pRenderObject );
			}
		}

		public Vec3 Position
		{
			get { return position; }
		}

		public Quat Rotation
		{
			get { return rotation; }
		}

		public Vec3 Scale
		{
			get { return scale; }
		}

		public unsafe Technique ForceTechnique
		{
			get { return forceTechnique; }
			set
			{
				if( forceTechnique == value )
					return;

				forceTechnique = value;

				// A null technique passes a null pointer.
				C.CQ.SetForceTechnique( pRenderObject, forceTechnique == null ? null : forceTechnique.pTechnique );
			}
		}

		public event AddToRenderQueueDelegate AddToRenderQueue;

		///<summary>
		///A delegate for the AddToRenderQueue event.
		/// </summary>
		public delegate void AddToRenderQueueDelegate( StaticMeshObject staticMeshObject, Camera camera,
			ref bool allowRender );

		///<summary>
		///Gets or sets the custom data attached to the object.
		/// </summary>
		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public object _InternalUserData
		{
			get { return internalUserData; }
			set { internalUserData = value; }
		}

		///<summary>
		///Specifies a custom shader parameter for the object.
		/// </summary>
		///<remarks>
		/// This is based on the index of the custom parameter entries
		/// specified in the material script for this object.
		///</remarks>
		/// <param name="index">The constant index to set; this can relate to
		///a predefined constant like WorldMatrix which is bound at a particular index,
		///or a custom constant. You can get to the latter by calling Material.GetCustomParameters
		///and extracting the CustomParametersEntry structure which is returned.
		/// </param>
		/// <param name="value">4D vector to set the parameter to</param>
		public unsafe void SetCustomGpuParameter( int index, Vec4 value )
		{
			// value is a by-value parameter passed by reference, so the caller's vector is never
			// altered.
			C.CQ.SetCustomParameter( pRenderObject, index, ref value );
		}

		/// <summary>
		/// Returns the render operation type.
		/// </summary>
		public unsafe RenderOperationType RenderOperationType
		{
			// No managed copy is kept; both accessors go straight through pRenderObject.
			get { return C.CQ.GetRenderOperationType( pRenderObject ); }
			set { C.CQ.SetRenderOperationType( pRenderObject, value ); }
		}

		/// <summary>
		/// Returns the render queue group.
		/// </summary>
		public unsafe RenderQueueGroups RenderQueueGroup
		{
			get { return renderQueueGroup; }
			set
			{
				if( renderQueueGroup == value )
					return;

				renderQueueGroup = value;

				C.CQ.SetRenderQueueGroup( pRenderObject, renderQueueGroup );
			}
		}

		public bool AllowSceneManagementCulling
		{
			get { return allowSceneManagementCulling; }
			set
			{
				if( allowSceneManagementCulling == value )
					return;
				allowSceneManagementCulling = value;



				// The two registrations stay exclusive: enabling culling takes the object off
				// targetToBeBuiltStaticMeshObjects and gives it a scene-graph slot, and disabling
				// does the reverse.
				if( allowSceneManagementCulling )
				{
					SceneManager.Instance.targetToBeBuiltStaticMeshObjects.Remove( this );
					SceneGraph_Add();
				}
				else
				{
					SceneManager.Instance.targetToBeBuiltStaticMeshObjects.Add( this );
					SceneGraph_Remove();
				}
			}
		}

		///<summary>
		///Gets or sets whether this object casts shadows.
		///</summary>
		public unsafe bool CastShadows
		{
			get { return castShadows; }
			set
			{
				if( castShadows == value )
					return;
				castShadows = value;

				// The pointer check lets the setter run after Dispose; the managed flag still
				// changes.
				if( pRenderObject != null )
					C.CQ.SetCastShadows( pRenderObject, castShadows );

				// The edge list is computed only when shadows turn on; turning them off leaves it
				// as it is.
				if( SceneManager.Instance.IsShadowTechniqueStencilBased() && CastShadows && vertexData != null && indexData != null )
					PreCalculateEdgeList();
			}
		}

		public unsafe bool UseStaticLighting
		{
			get { return useStaticLighting; }
			set
			{
				if( useStaticLighting == value )
					return;

				useStaticLighting = value;

				if( pRenderObject != null )
					C.CQ.SetUseStaticLighting( pRenderObject, useStaticLighting );
			}
		}

		public unsafe bool Visible
		{
			get { return visible; }
			set
			{
				if( visible == value )
					return;

				visible = value;

				if( pRenderObject != null )
					C.CQ.SetVisible( pRenderObject, visible );
			}
		}

		public unsafe void SetLightmap( Texture lightmap, Vec4 lightmapUVTransform )
		{
			// A null texture passes a null pointer; the UV transform is not kept on the managed
			// side.
			C.CQ.SetLightmap( pRenderObject, lightmap == null ? null : lightmap.pPrivate, ref lightmapUVTransform );
		}

		void SetBounds( ref Bounds bounds )
		{
			// The managed copy is stored first, so Bounds and the distance tests see the new box;
			// the centre is derived here.
			this.bounds = bounds;

			Vec3 newBoundsMinimum = bounds.Minimum;
			Vec3 newBoundsMaximum = bounds.Maximum;
			Vec3 newBoundsCenter = bounds.GetCenter();

			unsafe { C.CQ.SetBoundsAndCenter( pRenderObject, ref newBoundsMinimum, ref newBoundsMaximum, ref newBoundsCenter ); }
		}

		internal unsafe void RemoveLightFromIrrandianceVolumeLists( RenderLight light )
		{
			// Skipped after Dispose, when the pointer is null.
			if( pRenderObject != null )
				C.CQ.RemoveLightFromIrrandianceVolumeLists( pRenderObject, light.pLight );
		}

		///<summary>
		///The index corresponding to this object in the scene graph.
		///</summary>
		///<remarks>Value will be -1 if currently not added to the scene graph.</remarks>
		public int SceneGraphIndex
		{
			get { return sceneGraphIndex; }
		}

		///<summary>
		///Editor only!
		///</summary>
		public int _MapWalkGetSceneObjectsCounter
		{
			get { return sceneManagementGetSceneObjectsCounter; }
			set { sceneManagementGetSceneObjectsCounter = value; }
		}

		///<summary>
		///Gets or sets the value indicating the rendering distance for objects.
		///Set 0 to disable the culling.
		///</summary>
		public float RenderingDistance
		{
			get { return renderingDistance; }
			set
			{
				if( renderingDistance == value )
					return;
				renderingDistance = value;
				// Recomputed only on change. Example: 50 stores 2500.
				renderingDistanceSquared = renderingDistance * renderingDistance;
			}
		}

		/// <summary>
		/// Gets or sets the value indicating the rendering distance for shadows of objects.
		/// Set 0 to disable the culling.
		/// </summary>
		public float RenderingDistanceForShadows
		{
			get { return renderingDistanceForShadows; }
			set
			{
				if( renderingDistanceForShadows == value )
					return;
				renderingDistanceForShadows = value;
				renderingDistanceForShadowsSquared = renderingDistanceForShadows * renderingDistanceForShadows;
			}
		}

		public unsafe void PreCalculateEdgeList()
		{
			C.CQ.PreCalculateEdgeList( pRenderObject );
		}

		public unsafe void SetAffectingLights( RenderLight[] array, int count )
		{
			C.CR** pLights = null;
			// With count 0, a null pointer is passed and array is never read, so array may be
			// null; otherwise array must hold at least count elements or indexing throws.
			if( count != 0 )
			{
				pLights = RendererWorld.Instance.GetWorkBuffer( count );
				for( int n = 0; n < count; n++ )
					pLights[ n ] = array[ n ].pLight;
			}

			C.CQ.SetAffectingLights( pRenderObject, (IntPtr)pLights, count );
		}

		public unsafe PolygonMode OverridePolygonMode
		{
			get { return polygonMode; }
			set
			{
				if( polygonMode == value )
					return;

				polygonMode = value;

				C.CQ.SetOverridePolygonMode( pRenderObject, polygonMode );
			}
		}

		public unsafe int TransparentObjectSortPriority
		{
			get { return transparentObjectSortPriority; }
			set
			{
				if( transparentObjectSortPriority == value )
					return;

				transparentObjectSortPriority = value;

				C.CQ.SetTransparentObjectSortPriority( pRenderObject, transparentObjectSortPriority );
			}
		}

		void SceneGraph_Add()
		{
			if( sceneGraphIndex != -1 )
				Log.Fatal( "StaticMeshObject: SceneGraph_Add: sceneGraphIndex != -1." );
			// Registering twice is reported through Log.Fatal. The scene graph hands back the slot
			// index.
			sceneGraphIndex = SceneManager.Instance.SceneGraph.AddObject( Bounds, 1 );
			// The parallel list is padded with default entries until the returned index exists.
			// Example: Count 3 and index 5 adds three defaults, giving Count 6, then slot 5 is
			// filled.
			while( sceneGraphIndex >= SceneManager.Instance.sceneGraphObjects.Count )
				SceneManager.Instance.sceneGraphObjects.Add( default( SceneManager.SceneGraphObjectData ) );
			SceneManager.Instance.sceneGraphObjects[ sceneGraphIndex ] = new SceneManager.SceneGraphObjectData(null, this);
		}

		void SceneGraph_Remove()
		{
			if( sceneGraphIndex != -1 )
			{
				// The slot is blanked rather than removed, so other objects' indexes stay valid.
				SceneManager.Instance.SceneGraphObjects[ sceneGraphIndex ] = new SceneManager.SceneGraphObjectData( null, null );
				SceneManager.Instance.SceneGraph.RemoveObject( sceneGraphIndex );
				sceneGraphIndex = -1;
			}
		}

		void SceneGraph_Update()
		{
			if( sceneGraphIndex != -1 )
				SceneManager.Instance.SceneGraph.UpdateObject( sceneGraphIndex, Bounds, 1 );
		}

		public unsafe bool AllowHardwareInstancing
		{
			get { return allowHardwareInstancing; }
			set
			{
				if( allowHardwareInstancing == value )
					return;
				allowHardwareInstancing = value;

				// Skipped after Dispose; the managed flag still changes.
				if( pRenderObject != null )
					C.CQ.SetAllowHardwareInstancing( pRenderObject, allowHardwareInstancing );
			}
		}
	}
}
