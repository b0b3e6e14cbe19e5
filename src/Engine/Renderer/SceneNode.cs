/*
 * Wraps a native scene node held through realObject and keeps managed copies of its position,
 * rotation, scale and visibility, so setters can skip values that did not change. Any change to
 * the transform or to the attached objects sets transformInvalidated. GetWorldBounds then
 * recomputes the bounds lazily, and SceneGraph_Update pushes them into the SceneManager scene
 * graph. AllowSceneManagementCulling decides where a node lives: either in the scene graph at
 * sceneGraphIndex, or in allSceneNodesWhichNotUseSceneManagementCulling. The constructor must
 * create the native object before joining the scene graph, and Dispose undoes these steps in
 * reverse.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a node in the scene graph.
	/// </summary>
	/// <remarks>
	/// Movable objects can be attached to the node.
	/// </remarks>
	[LogicSystemBrowsable( true )]
	public sealed class SceneNode : IDisposable
	{
		/// <summary>
		/// Becomes null once Dispose has run, which makes a second Dispose do nothing.
		/// GetWorldBounds reports a null value through Log.Fatal.
		/// </summary>
		internal unsafe c.cQ* realObject;

		//

		Vec3 position;
		/// <summary>
		/// The setters compare new values against these copies, so an unchanged assignment never
		/// reaches c.cQ or the scene graph.
		/// </summary>
		Quat rotation = Quat.Identity;
		Vec3 scale = new Vec3( 1, 1, 1 );

		/// <summary>
		/// Starts true so that the first GetWorldBounds, reached from the constructor through
		/// SceneGraph_Add, computes real bounds. Only UpdateBoundingBox clears it.
		/// </summary>
		internal bool transformInvalidated = true;

		bool visible = true;

		/////////////////////////

		List<MovableObject> objects = new List<MovableObject>();

		Bounds boundingBox;

		object userData;
		object _internalUserData;

		bool allowSceneManagementCulling = true;

		int mapWalkGetSceneObjectsCounter;

		/// <summary>
		/// -1 means the node is not in the scene graph. Otherwise it holds the slot returned by
		/// SceneGraph.AddObject, which also indexes sceneGraphObjects.
		/// </summary>
		internal int sceneGraphIndex = -1;

		////////

		/// <summary>
		/// Constructor to initialize an instance of <see cref="SceneNode"/>.
		/// </summary>
		public unsafe SceneNode()
		{
			// Must be created first, because SceneGraph_Add reads bounds through GetWorldBounds,
			// which rejects a null realObject.
			realObject = ( c.cQ* )b.bY.createSceneNode( ( void* )SceneManager.realObject );

			SceneManager.Instance.allSceneNodes.Add( this );

			SceneGraph_Add();
		}

		/// <summary>
		/// Releases unmanaged and - optionally - managed resources.
		/// </summary>
		public unsafe void Dispose()
		{
			if( realObject != null )
			{
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodBase.GetCurrentMethod().Name );

				// Leaving the scene graph first sets sceneGraphIndex to -1, so the Detach calls
				// below skip SceneGraph_Update and do no bounds work for each object.
				SceneGraph_Remove();

				//detach all objects
				while( objects.Count != 0 )
					Detach( objects[ objects.Count - 1 ] );

				SceneManager.Instance.allSceneNodesWhichNotUseSceneManagementCulling.Remove( this );
				SceneManager.Instance.allSceneNodes.Remove( this );

				// The native node is destroyed only after every attached object has been detached
				// from it.
				b.bY.destroySceneNode( ( void* )SceneManager.realObject, realObject );
				realObject = null;
			}

			GC.SuppressFinalize( this );
		}

		/// <summary>
		/// Gets or sets the position of the node.
		/// </summary>
		public unsafe Vec3 Position
		{
			get { return position; }
			set
			{
				if( position == value )
					return;

				position = value;
				c.cQ.setPosition( realObject, ref position );

				transformInvalidated = true;
				SceneGraph_Update();
			}
		}

		/// <summary>
		/// Gets or sets the rotation of the node.
		/// </summary>
		public unsafe Quat Rotation
		{
			get { return rotation; }
			set
			{
				if( rotation == value )
					return;

				rotation = value;
				b.bU realValue;
				// b.bU.A turns the Quat into a b.bU value before c.cQ.setOrientation sees it; the
				// managed field keeps the Quat itself.
				b.bU.A( ref rotation, out realValue );
				c.cQ.setOrientation( realObject, ref realValue );

				transformInvalidated = true;
				SceneGraph_Update();
			}
		}

		/// <summary>
		/// Gets or sets the scale of the node.
		/// </summary>
		public unsafe Vec3 Scale
		{
			get { return scale; }
			set
			{
				if( scale == value )
					return;

				scale = value;
				c.cQ.setScale( realObject, ref scale );

				transformInvalidated = true;
				SceneGraph_Update();
			}
		}

		/// <summary>
		/// Changes quickly position, rotation and scale of node.
		/// </summary>
		/// <param name="position">A new value of <see cref="Position"/>.</param>
		/// <param name="rotation">A new value of <see cref="Rotation"/>.</param>
		/// <param name="scale">A new value of <see cref="Scale"/>.</param>
		public unsafe void SetTransform( Vec3 position, Quat rotation, Vec3 scale )
		{
			// Each part is compared and sent on its own, but invalidation and the scene graph
			// update run once at the end. Setting the three properties separately would update the
			// scene graph up to three times. If nothing differs, nothing is touched.
			bool transformChanged = false;

			if( this.position != position )
			{
				this.position = position;
				c.cQ.setPosition( realObject, ref position );
				transformChanged = true;
			}

			if( this.rotation != rotation )
			{
				this.rotation = rotation;
				b.bU realValue;
				b.bU.A( ref rotation, out realValue );
				c.cQ.setOrientation( realObject, ref realValue );
				transformChanged = true;
			}

			if( this.scale != scale )
			{
				this.scale = scale;
				c.cQ.setScale( realObject, ref scale );
				transformChanged = true;
			}

			if( transformChanged )
			{
				transformInvalidated = true;
				SceneGraph_Update();
			}
		}

		/// <summary>
		/// Gets or sets whether the scene node is visible.
		/// </summary>
		public unsafe bool Visible
		{
			get { return visible; }
			set
			{
				if( visible == value )
					return;

				// Visibility has no effect on bounds, so neither transformInvalidated nor the
				// scene graph changes here.
				visible = value;
				c.cQ.setVisible( realObject, visible );
			}
		}

		/// <summary>
		/// Attaches the movable object to the node.
		/// </summary>
		/// <param name="obj">The movable object.</param>
		public unsafe void Attach( MovableObject obj )
		{
			if( obj.MovableType == MovableObject.MovableTypes.Light )
				Log.Fatal( "Light sources should not be attached to scene nodes." );

			// An object without a native part is still tracked in objects and still gets the
			// sceneNode back-reference.
			if( obj.realObject != null )
				c.cQ.attachObject( realObject, obj.realObject );

			obj.sceneNode = this;

			objects.Add( obj );

			transformInvalidated = true;
			SceneGraph_Update();
		}

		/// <summary>
		/// Detaches the movable object from the node.
		/// </summary>
		/// <param name="obj">The movable object.</param>
		public unsafe void Detach( MovableObject obj )
		{
			objects.Remove( obj );

			if( obj.realObject != null )
				c.cQ.detachObject( realObject, obj.realObject );
			obj.sceneNode = null;

			transformInvalidated = true;
			SceneGraph_Update();
		}

		/// <summary>
		/// Gets the world space bounds of the node.
		/// </summary>
		/// <param name="result">The result.</param>
		public unsafe void GetWorldBounds( out Bounds result )
		{
			if( realObject == null )
				Log.Fatal( "SceneNode: GetWorldBounds: The object is disposed. realObject == null." );

			// Bounds are rebuilt only if something changed since the last UpdateBoundingBox; both
			// overloads share this lazy refresh.
			if( transformInvalidated )
				UpdateBoundingBox();

			result = boundingBox;
		}

		/// <summary>
		/// Gets the world space bounds of the node.
		/// </summary>
		public unsafe Bounds GetWorldBounds()
		{
			if( realObject == null )
				Log.Fatal( "SceneNode: GetWorldBounds: The object is disposed. realObject == null." );

			if( transformInvalidated )
				UpdateBoundingBox();

			return boundingBox;
		}

		/// <summary>
		/// Offers each visible attached object to the render queue after filtering. While model
		/// drawing is off in the scene or the camera, only sky geometry meshes pass. While effects
		/// are off, particle systems, ribbon trails and billboard sets are skipped. Returns true if
		/// at least one object reported that it was added.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe bool _AddToCurrentRenderQueue( Camera camera,
			bool onlyShadowCasters, bool irradianceVolume,
			ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo,
			RenderLight[] affectingLights )
		{
			var scene = SceneManager.Instance;

			bool added = false;

			// Passed by ref to every object of this node within one call, so later objects see
			// what earlier ones set; it starts false on each call.
			bool irradianceVolumeTerrainDrawed = false;

			for( int n = 0; n < objects.Count; n++ )
			{
				MovableObject obj = objects[ n ];

				if( !obj.Visible )
					continue;

				bool objectAdded = false;

				//check DrawModels
				MovableObject.MovableTypes objType = obj.MovableType;
				if( !scene.DrawModels || !camera.DrawModels )
				{
					if( objType == MovableObject.MovableTypes.Mesh )
					{
						MeshObject mo = ( MeshObject )obj;
						if( !mo.ThisIsSkyGeometry )
							continue;
					}
				}

				//check effects
				if( !scene.DrawEffects || !camera.DrawEffects )
				{
					switch( objType )
					{
					// A continue inside the switch continues the enclosing for loop, so the object
					// is skipped.
					case MovableObject.MovableTypes.ParticleSystem:
						continue;
					case MovableObject.MovableTypes.RibbonTrail:
						continue;
					}
					if( objType == MovableObject.MovableTypes.BillboardSet )
						continue;
				}

				if( obj.AddToCurrentRenderQueue( camera, onlyShadowCasters, irradianceVolume, ref irradianceVolumeCellLightsInfo, ref irradianceVolumeTerrainDrawed, affectingLights ) )
					objectAdded = true;

				if( objectAdded )
					added = true;
			}

			// Runs at most once per call, and only when something was queued.
			if( added )
				RendererWorld.Instance.defaultWorldRenderable.UpdateTransform();

			return added;
		}

		/// <summary>
		/// Gets a reference to the attached objects.
		/// </summary>
		public List<MovableObject> MovableObjects
		{
			// This is the live list. Adding or removing items directly bypasses the native attach,
			// the sceneNode back-reference and the bounds refresh that Attach and Detach perform.
			get { return objects; }
		}

		/// <summary>
		/// Gets or sets an arbitrary object associated with the scene node.
		/// </summary>
		[Browsable( false )]
		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		/// <summary>
		/// Gets or sets an arbitrary object associated with the scene node. This propery is internal.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		public object _InternalUserData
		{
			get { return _internalUserData; }
			set { _internalUserData = value; }
		}

		/// <summary>
		/// Gets or sets whether to use scene management culling for this node.
		/// </summary>
		public bool AllowSceneManagementCulling
		{
			get { return allowSceneManagementCulling; }
			set
			{
				if( allowSceneManagementCulling == value )
					return;
				allowSceneManagementCulling = value;

				// Exactly one membership holds at a time: the scene graph or the non-culled list.
				// The equality check above keeps SceneGraph_Add from running on a node that is
				// already in the graph.
				if( allowSceneManagementCulling )
				{
					SceneManager.Instance.allSceneNodesWhichNotUseSceneManagementCulling.Remove( this );
					SceneGraph_Add();
				}
				else
				{
					SceneManager.Instance.allSceneNodesWhichNotUseSceneManagementCulling.Add( this );
					SceneGraph_Remove();
				}
			}
		}

		unsafe void UpdateBoundingBox()
		{
			// Billboard sets have their bounds refreshed before the node's world AABB is read.
			for( int n = 0; n < objects.Count; n++ )
			{
				MovableObject obj = objects[ n ];
				if( obj.MovableType == MovableObject.MovableTypes.BillboardSet )
				{
					b.bx* realObject = ( ( BillboardSet )obj ).realObject;
					b.bx._updateBounds( realObject );
				}
			}
			Vec3 worldAABBMin;
			Vec3 worldAABBMax;
			bool worldAABBIsNull;
			c.cQ._update_and_getWorldAABB( realObject, out worldAABBMin, out worldAABBMax, out worldAABBIsNull );
			// A null AABB collapses to the single point Position, so the node still has a location
			// in the scene graph.
			if( !worldAABBIsNull )
				boundingBox = new Bounds( worldAABBMin, worldAABBMax );
			else
				boundingBox = new Bounds( Position );

			transformInvalidated = false;
		}

		/// <summary>
		/// Recomputes regardless of transformInvalidated and then pushes the result. The
		/// GetWorldBounds call inside SceneGraph_Update finds the flag already cleared and reuses
		/// these bounds.
		/// </summary>
		public void UpdateBounds()
		{
			UpdateBoundingBox();
			SceneGraph_Update();
		}

		public int SceneGraphIndex
		{
			get { return sceneGraphIndex; }
		}

		public int _MapWalkGetSceneObjectsCounter
		{
			get { return mapWalkGetSceneObjectsCounter; }
			set { mapWalkGetSceneObjectsCounter = value; }
		}

		public unsafe void SetAffectingLights( RenderLight[] array, int count )
		{
			// The buffer comes from RendererWorld for this count and is filled with
			// realLightWeakReference of the first count lights, so count must not exceed
			// array.Length.
			C.CR** arrayPtr = RendererWorld.Instance.GetWeakReferenceArray( count );
			for( int n = 0; n < count; n++ )
				arrayPtr[ n ] = array[ n ].realLightWeakReference;

			c.cQ.setAffectingLights( realObject, ( IntPtr )arrayPtr, count );
		}

		internal bool IsContainsObjectWithInternalFlag()
		{
			for( int n = 0; n < objects.Count; n++ )
			{
				var obj = objects[ n ];
				if( obj.GetInternalFlag() )
					return true;
			}
			return false;
		}

		public bool IsContainsObjectWithCastsShadowsEnabled()
		{
			for( int n = 0; n < objects.Count; n++ )
			{
				var obj = objects[ n ];
				if( obj.CastShadows )
					return true;
			}
			return false;
		}

		void SceneGraph_Add()
		{
			if( sceneGraphIndex != -1 )
				Log.Fatal( "SceneNode: SceneGraph_Add: sceneGraphIndex != -1." );

			Bounds b;
			GetWorldBounds( out b );
			sceneGraphIndex = SceneManager.Instance.SceneGraph.AddObject( b, 0 );

			// AddObject may return an index past the end of the list, and empty entries fill the
			// gap. Example: with 3 entries and index 5, entries 3, 4 and 5 are added, then entry 5
			// is overwritten with this node.
			while( SceneManager.Instance.sceneGraphObjects.Count <= sceneGraphIndex )
				SceneManager.Instance.sceneGraphObjects.Add( new SceneManager.SceneGraphObjectData() );

			SceneManager.Instance.sceneGraphObjects[ sceneGraphIndex ] = new SceneManager.SceneGraphObjectData( this, null );
		}

		void SceneGraph_Remove()
		{
			if( sceneGraphIndex != -1 )
			{
				// The slot is cleared before the index is released, so the entry stops referring
				// to this node.
				SceneManager.Instance.SceneGraphObjects[ sceneGraphIndex ] = new SceneManager.SceneGraphObjectData( null, null );
				SceneManager.Instance.SceneGraph.RemoveObject( sceneGraphIndex );
				sceneGraphIndex = -1;
			}
		}

		void SceneGraph_Update()
		{
			if( sceneGraphIndex != -1 )
			{
				Bounds b;
				GetWorldBounds( out b );
				SceneManager.Instance.SceneGraph.UpdateObject( sceneGraphIndex, b, 0 );
			}
		}
	}
}
