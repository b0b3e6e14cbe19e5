/*
 * Wraps a native scene object (mesh, particle system, billboard set, ribbon trail, light, camera
 * or dummy) for managed code. Attach binds the native pointer and registers the wrapper in the
 * scene manager's movable set, and DestroyNative unregisters it and clears the pointer. Each frame
 * TryAddToRenderQueue decides whether the object enters the current render queue: it filters by
 * shadow casting, rendering distance and subscriber veto, assigns affecting lights once per caller
 * pass, and works out the animation time step before handing off to native code. Most property
 * accessors forward straight to the native object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;
using Interop;

namespace Engine.Renderer
{
	/// <summary>
	/// This class represents base class for movables.
	/// </summary>
	[LogicSystemBrowsable( true )]
	public abstract class MovableObject : IDisposable
	{
		/// <summary>
		/// Contains types of movables.
		/// </summary>
		[EditorBrowsable( EditorBrowsableState.Never )]
		public enum MovableTypes
		{
			MeshObject,
			ParticleSystem,
			BillboardSet,
			RibbonTrail,
			Light,
			Camera,
			Dummy
		}

		/// <summary>
		/// Null before Attach and after DestroyNative; _IsDisposed reports on this pointer, while
		/// IsDisposed reports on the separate disposed flag.
		/// </summary>
		unsafe internal NativeMovableObject* nativeHandle;
		/// <summary>
		/// Read by ParentSceneNode, and by DestroyNative, which detaches from this node when
		/// destruction does not come through the scene manager.
		/// </summary>
		internal SceneNode attachedSceneNode;
		MovableTypes movableType;

		object userData;

		/// <summary>
		/// The Visible setter compares against this managed copy and skips the native call when the
		/// value is unchanged.
		/// </summary>
		bool visible = true;
		AddToRenderQueueDelegate addToRenderQueueEvent;

		bool useStaticLighting;

		bool disposed;

		/// <summary>
		/// The FrameRenderTime of the last frame in which an animation step was computed, so a
		/// second queueing in the same frame gets a zero step.
		/// </summary>
		float renderingUpdateTime;

		/// <summary>
		/// Seeded from the native object in Attach; the CastShadows getter returns this copy
		/// without querying native code.
		/// </summary>
		bool castShadows;

		/// <summary>
		/// Zero means no distance limit; see IsWithinRenderingDistance and
		/// IsWithinShadowRenderingDistance.
		/// </summary>
		float renderingDistance;
		float renderingDistanceForShadows;

		///////////////////////////////////////

		internal MovableObject()
		{
		}

		public virtual void Dispose()
		{
			// Only the managed flag is set here; nativeHandle is left for DestroyNative to clear.
			GC.SuppressFinalize( this );
			disposed = true;
		}

		public bool IsDisposed()
		{
			return disposed;
		}

		unsafe internal void Attach( NativeMovableObject* nativeObject, MovableTypes movableType )
		{
			this.nativeHandle = nativeObject;
			this.movableType = movableType;

			// Registration here is undone by DestroyNative, which removes the wrapper from the
			// same set.
			SceneManager.Instance.movableObjectSet.Add( this );

			castShadows = NativeMovableObject.getCastShadows( nativeObject );
		}

		unsafe internal void DestroyNative( bool sendToSceneManager )
		{
			if( this.nativeHandle != null )
			{
				// When the scene manager drives destruction (sendToSceneManager true) the node
				// detach is skipped; the Destroy path passes false and detaches first.
				if( !sendToSceneManager )
				{
					if( attachedSceneNode != null )
						attachedSceneNode.Detach( this );
				}

				// Drops every AddToRenderQueue subscriber so none is called on an unbound object.
				addToRenderQueueEvent = null;

				SceneManager.Instance.movableObjectSet.Remove( this );
				this.nativeHandle = null;
			}
		}

		internal void Destroy()
		{
			DestroyNative( false );
		}

		[Browsable( false )]
		public unsafe bool Visible
		{
			get { return visible; }
			set
			{
				if( visible == value )
					return;
				visible = value;
				NativeMovableObject.setVisible( nativeHandle, value );
			}
		}

		[Browsable( false )]
		public object UserData
		{
			get { return userData; }
			set { userData = value; }
		}

		[Browsable( false )]
		public SceneNode ParentSceneNode
		{
			get { return attachedSceneNode; }
		}

		[Browsable( false )]
		public unsafe RenderQueueGroups RenderQueueGroup
		{
			get { return NativeMovableObject.getRenderQueueGroup( nativeHandle ); }
			set { NativeMovableObject.setRenderQueueGroup( nativeHandle, value ); }
		}

		[Browsable( false )]
		public unsafe Bounds Bounds
		{
			get
			{
				Vec3 minimum;
				Vec3 maximum;
				NativeMovableObject.getBoundingBox( nativeHandle, out minimum, out maximum );
				return new Bounds( minimum, maximum ); ;
			}
		}

		[Browsable( false )]
		public unsafe bool CastShadows
		{
			get { return castShadows; }
			set
			{
				castShadows = value;
				NativeMovableObject.setCastShadows( nativeHandle, castShadows );
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		[Browsable( false )]
		public MovableTypes MovableType
		{
			get { return movableType; }
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public unsafe bool _IsDisposed()
		{
			return nativeHandle == null;
		}

		[Browsable( false )]
		public unsafe bool UseStaticLighting
		{
			get { return useStaticLighting; }
			set
			{
				useStaticLighting = value;
				if( nativeHandle != null )
					NativeMovableObject.SetUseStaticLighting( nativeHandle, useStaticLighting );
			}
		}

		///////////////////////////////////////

		/// <summary>
		/// Specifies the method that will handle an <see cref="AddToRenderQueue"/> event of the <see cref="MovableObject"/>.
		/// </summary>
		/// <param name="sender">The <see cref="MovableObject"/> that raised the event.</param>
		/// <param name="camera">The <see cref="Camera"/> which is used for rendering.</param>
		/// <param name="onlyShadowCasters">A flag indicates that is object in shadow caster mode.</param>
		/// <param name="allowRender">The event handler can set this value to <b>false</b>, which will prevent this object from being rendered at all this frame.</param>
		public delegate void AddToRenderQueueDelegate(
			MovableObject sender, Camera camera, bool onlyShadowCasters,
			ref bool allowRender );
		public event AddToRenderQueueDelegate AddToRenderQueue
		{
			add { addToRenderQueueEvent += value; }
			remove { addToRenderQueueEvent -= value; }
		}

		unsafe internal bool TryAddToRenderQueue( Camera camera, bool shadowMode,
			bool includingDirectionalShadowCascadesCoverage,
			ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo,
			ref bool affectingLightsAssigned, RenderLight[] affectingLightsArrayCache )
		{
			// In shadow mode a non-caster is rejected before any distance test or handler call.
			if( shadowMode && !CastShadows )
				return false;

			// For shadow-map cameras the distance is measured from the scene manager's current
			// updating camera with the shadow distance, not from the shadow-map camera itself.
			if( camera.IsForShadowMapGeneration() )
			{
				if( !IsWithinShadowRenderingDistance(
					SceneManager.Instance.CurrentUpdatingCamera ) )
					return false;
			}
			else
			{
				if( !IsWithinRenderingDistance( camera ) )
					return false;
			}

			//addToRenderQueueEvent
			bool allowRender = true;
			// All handlers share allowRender by reference, so each later handler sees the value
			// left by earlier ones, and any of them can veto.
			if( addToRenderQueueEvent != null )
				addToRenderQueueEvent( this, camera, shadowMode, ref allowRender );
			if( !allowRender )
				return false;

			// The flag is passed by reference and set below, so lights are resolved at most once
			// per caller pass; shadow-map cameras, and nodes whose attached objects are none of
			// them flagged, get an empty light list.
			if( !affectingLightsAssigned )
			{
				if( !camera.IsForShadowMapGeneration() )
				{
					if( ParentSceneNode.AnyAttachedObjectFlagged() )
					{
						RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetAffectingLightsForObject( camera, affectingLightsArrayCache,
							ParentSceneNode );
					}
					else
					{
						ParentSceneNode.SetAffectingLights( null, 0 );
					}
				}
				else
				{
					ParentSceneNode.SetAffectingLights( null, 0 );
				}

				affectingLightsAssigned = true;
			}

			bool firstTimeUpdated = false;
			float animationTimeStep = 0;
			// The animation step is only computed when cascade coverage is included; otherwise
			// native code gets false and zero.
			if( includingDirectionalShadowCascadesCoverage )
			{
				RendererWorld renderer = RendererWorld.Instance;

				// Example: last update 1.00, previous frame 1.00, current 1.02 gives
				// firstTimeUpdated false, step = speed times frame step, stored 1.02; a second
				// call at 1.02 takes the else branch with step 0. A last update of 0.50 would make
				// firstTimeUpdated true.
				if( renderer.FrameRenderTime != renderingUpdateTime )
				{
					firstTimeUpdated = ( renderingUpdateTime != renderer.PreviousFrameRenderTime );
					animationTimeStep = renderer.ddActualSpeed * renderer.FrameRenderTimeStep;
					renderingUpdateTime = renderer.FrameRenderTime;
				}
				else
				{
					firstTimeUpdated = false;
					animationTimeStep = 0;
				}
			}

			// The final argument tells native code whether this is a mesh object; a false native
			// result makes the whole call report failure.
			if( !NativeMovableObject.addToCurrentRenderQueue( nativeHandle, camera.nativeCamera,
				includingDirectionalShadowCascadesCoverage,
				ref irradianceVolumeCellLightsInfo, firstTimeUpdated, animationTimeStep,
				movableType == MovableTypes.MeshObject ) )
			{
				return false;
			}

			return true;
		}

		internal virtual void OnLightAffecting( RenderLight light ) { }

		/// <summary>
		/// Gets or sets the rendering distance.
		/// </summary>
		[Browsable( false )]
		public float RenderingDistance
		{
			get { return renderingDistance; }
			set { renderingDistance = value; }
		}

		/// <summary>
		/// Gets or sets the rendering distance for shadows.
		/// </summary>
		[Browsable( false )]
		public float RenderingDistanceForShadows
		{
			get { return renderingDistanceForShadows; }
			set { renderingDistanceForShadows = value; }
		}

		public unsafe float _GetBoundingRadius()
		{
			return NativeMovableObject.getBoundingRadius( nativeHandle );
		}

		internal unsafe bool IsWithinRenderingDistance( Camera camera )
		{
			// A distance of 0 skips the native check; for example 50 makes native code test the
			// object against the camera at that range.
			return RenderingDistance == 0 || NativeMovableObject.checkVisibilityByRenderingDistance( nativeHandle, camera.nativeCamera, RenderingDistance );
		}

		internal unsafe bool IsWithinShadowRenderingDistance( Camera camera )
		{
			return RenderingDistanceForShadows == 0 || NativeMovableObject.checkVisibilityByRenderingDistance( nativeHandle, camera.nativeCamera, RenderingDistanceForShadows );
		}

		internal unsafe bool HasLightingPass()
		{
			return NativeMovableObject.isExistsPassWithEnabledLighting( nativeHandle );
		}
	}
}
