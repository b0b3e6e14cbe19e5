/*
 * Wraps a native scene-graph node and keeps its position, rotation, scale and visibility in
 * managed fields, so reads need no native call and a write within 0.0001 of the stored value is
 * skipped. A transform change, attach or detach goes through _SetForceUpdateTransform, which adds
 * the node once to the scene manager's transformChangedSceneNodes list and marks the cached world
 * bounds dirty. GetWorldBounds then recomputes the bounds lazily through Update. The constructor
 * registers the node in the scene manager's node set. Dispose detaches the attached objects,
 * unregisters the node and destroys the native node.
 */
using System;
using System.Reflection;
using System.ComponentModel;
using System.Collections.Generic;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// A node in the scene graph.
	/// </summary>
	/// <remarks>
	/// A node in the scene graph. A node is a couple a transformation - this describes the location of an object in space relative to its parent.
	/// </remarks>
	[LogicSystemBrowsable(true)]
	public sealed unsafe class SceneNode : IDisposable, _ISceneObject
	{
		/// <summary>
		/// Dispose sets this pointer to null; Dispose and Update both treat null as a destroyed
		/// node.
		/// </summary>
		internal OgreInterop.NativeSceneNode* nativeHandle;

		bool visible = true;
		Vec3 position = Vec3.Zero;
		Quat rotation = Quat.Identity;
		Vec3 scale = new Vec3(1, 1, 1);
		/// <summary>
		/// Keeps _SetForceUpdateTransform from adding the node to transformChangedSceneNodes a
		/// second time.
		/// </summary>
		internal bool isQueuedForTransformUpdate;
		/// <summary>
		/// Starts true so the first GetWorldBounds call computes the bounds; Update clears it only
		/// when a native node exists.
		/// </summary>
		internal bool boundsDirty = true;

		/// <summary>
		/// Cached result of Update; it is current only while boundsDirty is false.
		/// </summary>
		Bounds worldBounds;
		List<MovableObject> objects = new List<MovableObject>();

		bool allowSceneManagementCulling = true;

		int counter;

		//user data
		object userObject;
		object internalUserObject;

		//internal stuff
		internal _SceneObjectData sceneObjectData = new _SceneObjectData( _SceneObjectGroups.SceneNode );

		/// <summary>
		/// Constructor.
		/// </summary>
		public SceneNode()
		{
			var manager = SceneManager.Instance;
			nativeHandle = (OgreInterop.NativeSceneNode*)OgreInterop2.SceneManagerNative.createSceneNode( SceneManager.nativeSceneManager );

			//add to cache
			manager.sceneNodeSet.Add( this );
			// A new node starts queued for a transform update, and the flag is set to match so
			// _SetForceUpdateTransform does not add it again.
			manager.transformChangedSceneNodes.Add( this );
			isQueuedForTransformUpdate = true;
		}

		public void Dispose()
		{
			// A null handle means the node is already disposed, so a repeated Dispose only
			// suppresses finalization.
			if( nativeHandle != null )
			{
				//check that world was not destroyed
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

				// Detach removes the object from objects, so taking the last entry each time
				// empties the list without shifting elements and ends the loop.
				while( objects.Count != 0 )
					Detach( objects[ objects.Count - 1 ] );

				// The node is removed from the scene graph only if the graph currently holds it.
				if( sceneObjectData.IsPushed )
					SceneManager.Instance._SceneGraph.RemoveObject( this );

				// The node may be in the no-culling set because AllowSceneManagementCulling was
				// turned off, so it is removed from that set as well.
				SceneManager.Instance.noCullingSceneNodeSet.Remove( this );
				SceneManager.Instance.sceneNodeSet.Remove( this );
				OgreInterop2.SceneManagerNative.destroySceneNode( SceneManager.nativeSceneManager, nativeHandle );
				nativeHandle = null;
			}
			GC.SuppressFinalize( this );
		}

		public Vec3 Position
		{
			get { return position; }
			set
			{
				// A value within tolerance 0.0001 of the current position counts as unchanged,
				// which saves the native call and the transform update.
				if( value.Equals( position, 0.0001f ) )
					return;

				position = value;
				OgreInterop.NativeSceneNode.setPosition( nativeHandle, ref position );
				_SetForceUpdateTransform();
			}
		}

		public Quat Rotation
		{
			get { return rotation; }
			set
			{
				if( value.Equals( rotation, 0.0001f ) )
					return;

				rotation = value;
				// The managed quaternion is converted to the interop layout before it is passed to
				// the native node.
				OgreInterop2.QuaternionData q;
				OgreInterop2.QuaternionData.CopyFromQuat( ref rotation, out q );
				OgreInterop.NativeSceneNode.setOrientation( nativeHandle, ref q );
				_SetForceUpdateTransform();
			}
		}

		public Vec3 Scale
		{
			get { return scale; }
			set
			{
				if( value.Equals( scale, 0.0001f ) )
					return;

				scale = value;
				OgreInterop.NativeSceneNode.setScale( nativeHandle, ref scale );
				_SetForceUpdateTransform();
			}
		}

		/// <summary>
		/// Sets all three parts in one call. Each component is compared with the stored value using
		/// tolerance 0.0001, and only the changed parts are sent to the native node. The update is
		/// scheduled at most once. Example: if pos differs only by 0.00005 on X, position is left
		/// alone, while a 0.001 change on Y replaces it.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetTransform( ref Vec3 pos, ref Quat rot, ref Vec3 scl )
		{
			bool dirty = false;

			if( Math.Abs( pos.X - position.X ) > 0.0001f || Math.Abs( pos.Y - position.Y ) > 0.0001f || Math.Abs( pos.Z - position.Z ) > 0.0001f )
			{
				position = pos;
				OgreInterop.NativeSceneNode.setPosition( nativeHandle, ref position );
				dirty = true;
			}

			if( Math.Abs( rot.X - rotation.X ) > 0.0001f || Math.Abs( rot.Y - rotation.Y ) > 0.0001f || Math.Abs( rot.Z - rotation.Z ) > 0.0001f || Math.Abs( rot.W - rotation.W ) > 0.0001f )
			{
				rotation = rot;
				OgreInterop2.QuaternionData q;
				OgreInterop2.QuaternionData.CopyFromQuat( ref rotation, out q );
				OgreInterop.NativeSceneNode.setOrientation( nativeHandle, ref q );
				dirty = true;
			}

			if( Math.Abs( scl.X - scale.X ) > 0.0001f || Math.Abs( scl.Y - scale.Y ) > 0.0001f || Math.Abs( scl.Z - scale.Z ) > 0.0001f )
			{
				scale = scl;
				OgreInterop.NativeSceneNode.setScale( nativeHandle, ref scale );
				dirty = true;
			}

			// One scheduling call covers any mix of changed parts.
			if( dirty )
				_SetForceUpdateTransform();
		}

		public bool Visible
		{
			get { return visible; }
			set
			{
				// A change in visibility neither schedules a transform update nor marks the bounds
				// dirty.
				if( visible == value )
					return;

				visible = value;
				OgreInterop.NativeSceneNode.setVisible( nativeHandle, visible );
			}
		}

		public void Attach( MovableObject obj )
		{
			// Attaching a light is reported through Log.Fatal.
			if( obj.MovableType == MovableObject.MovableTypes.Light )
				Log.Fatal( "Light sources should not be attached to scene nodes." );

			// An object without a native handle is still tracked on the managed side, so it
			// appears in MovableObjects and is offered to the render queue.
			if( obj.nativeHandle != null )
				OgreInterop.NativeSceneNode.attachObject( nativeHandle, obj.nativeHandle );

			obj.attachedSceneNode = this;

			objects.Add( obj );

			// Attaching changes the node's bounds, so they are marked dirty and an update is
			// scheduled.
			_SetForceUpdateTransform();
		}

		public void Detach( MovableObject obj )
		{
			// If obj is not attached, List.Remove leaves the list unchanged, but the native detach
			// and the back-reference reset still run.
			objects.Remove( obj );

			if( obj.nativeHandle != null )
				OgreInterop.NativeSceneNode.detachObject( nativeHandle, obj.nativeHandle );

			obj.attachedSceneNode = null;

			_SetForceUpdateTransform();
		}

		/// <summary>
		/// Calls Update only when a transform or attachment change has marked the bounds dirty;
		/// otherwise it returns the cached bounds.
		/// </summary>
		public void GetWorldBounds( out Bounds result )
		{
			if( boundsDirty )
				Update();
			result = worldBounds;
		}

		public Bounds GetWorldBounds()
		{
			if( boundsDirty )
				Update();
			return worldBounds;
		}

		/// <summary>
		/// Offers each visible attached object to the render queue and returns true if at least one
		/// was added; in that case the node is counted once in the per-frame statistics. Meshes are
		/// skipped when either the scene manager or the camera has model drawing off, except sky
		/// geometry. Particle systems, ribbon trails and billboard sets are skipped when either has
		/// effect drawing off.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool _AddToCurrentRenderQueue( Camera camera,
			bool onlyShadowCasters, bool irradianceVolume, ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo, RenderLight[] affectingLights )
		{
			var sceneManager = SceneManager.Instance;
			bool added = false;

			// Passed by reference to each object's TryAddToRenderQueue, so its value carries over
			// from one object to the next.
			bool atLeastOneObjectForInsertToGameSceneObjects = false;

			for( int n = 0; n < objects.Count; n++ )
			{
				var obj = objects[ n ];
				if( !obj.Visible )
					continue;

				var type = obj.MovableType;

				//skip models unless they are sky geometry
				if( ( !sceneManager.DrawModels || !camera.DrawModels ) && type == MovableObject.MovableTypes.MeshObject )
				{
					var mesh = (MeshObject)obj;
					if( !mesh.ThisIsSkyGeometry )
						continue;
				}

				if( !sceneManager.DrawEffects || !camera.DrawEffects )
				{
					switch( type )
					{
					case MovableObject.MovableTypes.ParticleSystem:
						continue;
					case MovableObject.MovableTypes.RibbonTrail:
					case MovableObject.MovableTypes.BillboardSet:
						continue;
					}
				}

				if( obj.TryAddToRenderQueue( camera, onlyShadowCasters, irradianceVolume,
					ref irradianceVolumeCellLightsInfo, ref atLeastOneObjectForInsertToGameSceneObjects, affectingLights ) )
				{
					added = true;
				}
			}

			if( added )
				RendererWorld.Instance.perFrameStatistics.CountSceneNode();

			return added;
		}

		/// <summary>
		/// Returns the live list, so changes made through it bypass Attach and Detach and their
		/// native calls.
		/// </summary>
		public List<MovableObject> MovableObjects
		{
			get { return objects; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _SetForceUpdateTransform()
		{
			if( !isQueuedForTransformUpdate )
			{
				//schedule for update
				SceneManager.Instance.transformChangedSceneNodes.Add( this );
				isQueuedForTransformUpdate = true;
			}
			// The bounds are marked dirty even when the node is already queued, so any later
			// change still forces a recompute.
			boundsDirty = true;
		}

		[Browsable( false )]
		public object UserData
		{
			get { return userObject; }
			set { userObject = value; }
		}

		[EditorBrowsable( EditorBrowsableState.Never ), Browsable( false )]
		public object _InternalUserData
		{
			get { return internalUserObject; }
			set { internalUserObject = value; }
		}

		public bool AllowSceneManagementCulling
		{
			get { return allowSceneManagementCulling; }
			set
			{
				if( allowSceneManagementCulling == value )
					return;

				allowSceneManagementCulling = value;

				// Turning culling back on removes the node from the no-culling set and schedules a
				// transform update. Turning it off adds the node to that set and takes it out of
				// the scene graph if it is there.
				if( allowSceneManagementCulling )
				{
					SceneManager.Instance.noCullingSceneNodeSet.Remove( this );
					_SetForceUpdateTransform();
				}
				else
				{
					SceneManager.Instance.noCullingSceneNodeSet.Add( this );

					//remove from scene
					if( sceneObjectData.IsPushed )
						SceneManager.Instance._SceneGraph.RemoveObject( this );
				}
			}
		}

		/// <summary>
		/// Refreshes billboard-set bounds first, then updates the native node and reads its world
		/// AABB. An infinite box is replaced by bounds built from Position alone. With no native
		/// handle the bounds are cleared but boundsDirty stays true, so every later call runs
		/// Update again.
		/// </summary>
		void Update()
		{
			if( nativeHandle == null )
			{
				worldBounds = Bounds.Cleared;
			}
			else
			{
				//update billboards
				for( int n = 0; n < objects.Count; n++ )
				{
					var obj = objects[ n ];
					if( obj.MovableType == MovableObject.MovableTypes.BillboardSet )
					{
						var set = (BillboardSet)obj;
						OgreInterop2.BillboardSetNative._updateBounds( set.nativeSet );
					}
				}

				OgreInterop.NativeSceneNode._update( nativeHandle, true, true );

				Vec3 min, max;
				bool infinite;
				OgreInterop.NativeSceneNode._getWorldAABB( nativeHandle, out min, out max, out infinite );

				if( !infinite )
					worldBounds = new Bounds( min, max );
				else
					worldBounds = new Bounds( Position );

				boundsDirty = false;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public _SceneObjectData _SceneData
		{
			get { return sceneObjectData; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public int _MapWalkGetSceneObjectsCounter
		{
			get { return counter; }
			set { counter = value; }
		}

		/// <summary>
		/// Copies the native light pointers of the first count lights into a buffer from
		/// RendererWorld and hands that buffer to the native node; array must hold at least count
		/// elements.
		/// </summary>
		public void SetAffectingLights( RenderLight[] array, int count )
		{
			var buf = RendererWorld.Instance.GetAffectingLightsArrayBeforeAnyUsage( count );
			for( int n = 0; n < count; n++ )
				buf[ n ] = array[ n ].nativeLight;
			OgreInterop.NativeSceneNode.setAffectingLights( nativeHandle, new IntPtr( buf ), count );
		}

		/// <summary>
		/// Returns true as soon as one attached object reports a lighting pass.
		/// </summary>
		internal bool AnyAttachedObjectFlagged()
		{
			for( int n = 0; n < objects.Count; n++ )
			{
				if( objects[ n ].HasLightingPass() )
					return true;
			}
			return false;
		}
	}
}
