/*
 * Wraps a native scene object, keeps managed copies of some of its settings such as visibility,
 * shadow casting and polygon mode, and forwards changes to the native side. InitMovableObject
 * binds the native pointer and registers the object in the scene manager's list.
 * ShutdownMovableObject detaches the object, unregisters it and drops the pointer. During
 * rendering, AddToCurrentRenderQueue filters the object by shadow flag, rendering distance and
 * subscriber veto, computes light info once per caller flag, and then hands the object to the
 * native queue call.
 */
using System;
using System.Collections.Generic;
using Engine.MathEx;
using System.ComponentModel;

namespace Engine.Renderer
{
	/// <summary>
	/// A movable object is an object that can be attached to a SceneNode.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public abstract class MovableObject : IDisposable
	{
		/// <summary>
		/// This is null before InitMovableObject and after ShutdownMovableObject. _IsDisposed
		/// reports exactly that null state, which is separate from the isDisposed flag set by
		/// Dispose.
		/// </summary>
		internal unsafe b.bm* nativeObject;
		internal SceneNode parentSceneNode;

		MovableTypes movableType;
		object userDataValue;

		bool useStaticLighting;

		AddToRenderQueueDelegate addToRenderQueueDelegate;
		float lastFrameRenderTime;
		bool castShadowsValue;
		float renderingDistanceValue;
		float renderingDistanceForShadowsValue;
		/// <summary>
		/// Starts true without reading the native object, so a first assignment of true is skipped
		/// by the setter's equality check.
		/// </summary>
		bool visibleValue = true;
		PolygonMode overridePolygonMode = PolygonMode.Solid;

		//

		internal MovableObject()
		{
		}

		//

		public virtual void Dispose()
		{
			// Only suppresses finalization and sets the managed flag; the native pointer and the
			// scene manager registration are cleared by ShutdownMovableObject.
			GC.SuppressFinalize( this );
			isDisposed = true;
		}

		private bool isDisposed;

		public bool IsDisposed()
		{
			return isDisposed;
		}

		internal unsafe void InitMovableObject( b.bm* nativeObject, MovableTypes movableType )
		{
			// The pointer must be stored before registration and before the cast-shadows read.
			// That read makes the cached CastShadows value start out matching the native object.
			this.nativeObject = nativeObject;
			this.movableType = movableType;

			//add to the SceneManager.movableObjects
			SceneManager.Instance.movableObjects.Add( this );

			//init castShadows
			castShadowsValue = b.bm.getCastShadows( nativeObject );
		}

		internal unsafe void ShutdownMovableObject( bool skipDetachFromParentNode )
		{
			// The null check makes a second shutdown a no-op, so detaching and list removal happen
			// at most once after each Init.
			if( nativeObject != null )
			{
				// Passing true leaves the parent node link untouched; false asks the parent node
				// to Detach this object first.
				if( !skipDetachFromParentNode )
				{
					if( parentSceneNode != null )
						parentSceneNode.Detach( this );
				}

				// Dropping the handlers releases this object's references to its subscribers.
				addToRenderQueueDelegate = null;

				//remove from SceneManager.movableObjects
				SceneManager.Instance.movableObjects.Remove( this );

				nativeObject = null;
			}
		}

		internal void ShutdownMovableObject()
		{
			ShutdownMovableObject( false );
		}

		[Browsable( false )]
		public unsafe bool Visible
		{
			get { return visibleValue; }
			set
			{
				// Unchanged values return early, so the native state is written only on an actual
				// change.
				if( visibleValue == value )
					return;
				visibleValue = value;
				b.bm.setVisible( nativeObject, value );
			}
		}

		[Browsable( false )]
		public object UserData
		{
			get { return userDataValue; }
			set { userDataValue = value; }
		}

		[Browsable( false )]
		public SceneNode ParentSceneNode
		{
			get { return parentSceneNode; }
		}

		[Browsable( false )]
		public unsafe RenderQueueGroups RenderQueueGroup
		{
			get { return b.bm.getRenderQueueGroup( nativeObject ); }
			set { b.bm.setRenderQueueGroup( nativeObject, value ); }
		}

		[Browsable( false )]
		public unsafe Bounds Bounds
		{
			get
			{
				Vec3 min, max;
				b.bm.getBoundingBox( nativeObject, out min, out max );
				return new Bounds( min, max );
			}
		}

		[Browsable( false )]
		public unsafe bool CastShadows
		{
			get { return castShadowsValue; }
			set
			{
				// Unlike Visible, every assignment is forwarded to the native object, even when
				// the value is unchanged.
				castShadowsValue = value;
				b.bm.setCastShadows( nativeObject, castShadowsValue );
			}
		}

		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public MovableTypes MovableType
		{
			get { return movableType; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe bool _IsDisposed()
		{
			return nativeObject == null;
		}

		[Browsable( false )]
		public unsafe bool UseStaticLighting
		{
			get { return useStaticLighting; }
			set
			{
				useStaticLighting = value;
				// The value is always stored but is only pushed to the native side when a native
				// object exists.
				if( nativeObject != null )
					b.bm.SetUseStaticLighting( nativeObject, useStaticLighting );
			}
		}

		/// <summary>
		/// Every subscriber gets the same allowRender by reference. A handler that sets it to false
		/// keeps the object out of this pass, unless a later handler sets it back to true.
		/// </summary>
		public delegate void AddToRenderQueueDelegate( MovableObject sender, Camera camera,
			bool onlyShadowCasters, ref bool allowRender );

		public event AddToRenderQueueDelegate AddToRenderQueue
		{
			add { addToRenderQueueDelegate += value; }
			remove { addToRenderQueueDelegate -= value; }
		}

		internal unsafe bool AddToCurrentRenderQueue(
			Camera camera,
			bool onlyShadowCasters,
			bool forShadowGeneration,
			ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo,
			ref bool lightInfoCalculated,
			RenderLight[] lightPoolForCalculatedLightInfo )
		{
			//CastShadows flag
			if( onlyShadowCasters && !CastShadows )
				return false;

			//rendering distance
			if( camera.IsForShadowMapGeneration() )
			{
				// For a shadow-map camera, the shadow distance is checked against the scene
				// manager's current updating camera rather than against the shadow camera itself.
				if( !CheckRenderingDistanceForShadows(
					SceneManager.Instance.CurrentUpdatingCamera ) )
					return false;
			}
			else
			{
				if( !CheckRenderingDistance( camera ) )
					return false;
			}

			//add to render queue
			bool allowRender = true;
			if( addToRenderQueueDelegate != null )
				addToRenderQueueDelegate( this, camera, onlyShadowCasters, ref allowRender );
			if( !allowRender )
				return false;

			//recalculate light info
			if( !lightInfoCalculated )
			{
				// lightInfoCalculated belongs to the caller, so light info is worked out at most
				// once across all calls that share it. Shadow-map cameras, and nodes whose
				// GetCanBeMergedLightInfosFast returns false, get their affecting lights cleared
				// instead. ParentSceneNode must be non-null here.
				if( !camera.IsForShadowMapGeneration() )
				{
					if( ParentSceneNode.GetCanBeMergedLightInfosFast() )
					{
						RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetAffectingLightsForObject(
							camera, lightPoolForCalculatedLightInfo, ParentSceneNode );
					}
					else
						ParentSceneNode.SetAffectingLights( null, 0 );
				}
				else
					ParentSceneNode.SetAffectingLights( null, 0 );

				lightInfoCalculated = true;
			}

			bool lastRender = false;
			float renderTimeStepPassed = 0;
			// Timing values are computed only on the first shadow-generation call of a frame,
			// tracked through lastFrameRenderTime. Example: with PreviousFrameRenderTime 1.00,
			// FrameRenderTime 1.04 and a stored 1.00, lastRender is false, while a stored 0.92
			// makes it true. With cubicInterpolateTimeStep 0.5 and FrameRenderTimeStep 0.04, the
			// step is 0.02. A second call at 1.04 gets false and 0.
			if( forShadowGeneration )
			{
				RendererWorld world = RendererWorld.Instance;
				if( world.FrameRenderTime != lastFrameRenderTime )
				{
					lastRender = ( lastFrameRenderTime != world.PreviousFrameRenderTime );
					renderTimeStepPassed = world.cubicInterpolateTimeStep * world.FrameRenderTimeStep;
					lastFrameRenderTime = world.FrameRenderTime;
				}
				else
				{
					lastRender = false;
					renderTimeStepPassed = 0;
				}
			}

			// The final argument is true only for MeshObject, and the native call's result becomes
			// this method's result.
			if( !b.bm.addToCurrentRenderQueue( nativeObject, camera.nativeObject,
				forShadowGeneration,
				ref irradianceVolumeCellLightsInfo,
				lastRender, renderTimeStepPassed,
				movableType == MovableTypes.MeshObject ) )
				return false;

			return true;
		}

		internal virtual void AddToCurrentRenderQueueEnd( RenderLight light )
		{
		}

		[Browsable( false )]
		public float RenderingDistance
		{
			get { return renderingDistanceValue; }
			set { renderingDistanceValue = value; }
		}

		[Browsable( false )]
		public float RenderingDistanceForShadows
		{
			get { return renderingDistanceForShadowsValue; }
			set { renderingDistanceForShadowsValue = value; }
		}

		public unsafe float _GetBoundingRadius()
		{
			return b.bm.getBoundingRadius( nativeObject );
		}

		internal unsafe bool CheckRenderingDistance( Camera camera )
		{
			// Zero means no limit and passes without any native call. Any other value, such as 50,
			// is passed on as the limit for the native test. The shadow variant below follows the
			// same rule with its own value.
			return RenderingDistance == 0 ||
				b.bm.checkVisibilityByRenderingDistance( nativeObject, camera.nativeObject, RenderingDistance );
		}

		internal unsafe bool CheckRenderingDistanceForShadows( Camera camera )
		{
			return RenderingDistanceForShadows == 0 ||
				b.bm.checkVisibilityByRenderingDistance( nativeObject, camera.nativeObject, RenderingDistanceForShadows );
		}

		internal unsafe bool IsExistsPassWithEnabledLighting()
		{
			return b.bm.isExistsPassWithEnabledLighting( nativeObject );
		}

		[Browsable( false )]
		public unsafe PolygonMode OverridePolygonMode
		{
			get { return overridePolygonMode; }
			set
			{
				// Starts as Solid without reading the native side, and unchanged values are not
				// forwarded.
				if( overridePolygonMode == value )
					return;
				overridePolygonMode = value;
				b.bm.setOverridePolygonMode( nativeObject, overridePolygonMode );
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public enum MovableTypes
		{
			MeshObject,
			ParticleSystem,
			BillboardSet,
			RibbonTrail,
			Light,
			Camera,
			Dummy,
		}
	}
}
