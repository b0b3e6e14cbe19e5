/*
 * Wraps one native scene entity as a movable object bound to a Mesh, and exposes its animation
 * states, sub-entities, skeleton, vertex data for animation binding and manual LOD levels. Each of
 * these wrappers is built from native queries on first access and then cached, so repeated reads
 * return the same objects. Dispose first cuts every cached wrapper loose from its native pointer,
 * then detaches and destroys the native entity. Setting impl to null afterwards makes that native
 * part run only once. The nested classes are thin pass-throughs that forward each member to native
 * calls on the pointer they hold.
 */
#region Using Directives

using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;
using Interop;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a geometric object.
	/// </summary>
	public unsafe sealed class MeshObject : MovableObject
	{
		/// <summary>
		/// Native entity pointer; it is null after Dispose, and the forwarding methods pass it on
		/// without a check.
		/// </summary>
		EntityInterop* impl;

		Mesh mesh;

		//animation
		bool animationStatesInstantiated;
		/// <summary>
		/// Null until AnimationStates is first read, and still null if the entity reports no
		/// states; keyed by each state's name as read from native code.
		/// </summary>
		Dictionary<string, AnimationState> animationStates;

		//SubObjects
		SubObject[] subObjects;

		/// <summary>
		/// Cached by Skeleton once the entity reports one; it stays null for an entity without a
		/// skeleton, and each read then queries native code again.
		/// </summary>
		SkeletonInstance skeletonInstance;

		VertexData sharedVerticesVertexDataAnimationBinding;

		//
		bool thisIsSkyGeometry;

		//manual lods
		bool manualLodLevelsInstantiated;
		/// <summary>
		/// Built once by ManualLodLevels; Dispose sets it to null without clearing
		/// manualLodLevelsInstantiated, so the getter then keeps returning null.
		/// </summary>
		ManualLodMeshObject[] manualLodLevels;

		/// <summary>
		/// Carries the object being filled into the static callback, which receives only the state
		/// pointer; it is set only while the native enumeration runs.
		/// </summary>
		static MeshObject tempAnimationStatesMeshObject;

		internal MeshObject( EntityInterop* impl, Mesh mesh )
		{
			this.impl = impl;
			this.mesh = mesh;

			// Registers the entity's movable-object view with the base class under the MeshObject
			// type.
			Attach( (NativeMovableObject*)EntityInterop.castToMovableObject( impl ), MovableTypes.MeshObject );
		}

		public override void Dispose()
		{
			if( impl != null )
			{
				// Disposing after the renderer has shut down is reported through Log.Fatal.
				if( RendererWorld.Instance == null )
					Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

				//manual lod meshes
				if( manualLodLevels != null )
				{
					foreach( ManualLodMeshObject obj in manualLodLevels )
						obj.Release();
					manualLodLevels = null;
				}

				//GeometryVertexData
				if( sharedVerticesVertexDataAnimationBinding != null )
				{
					sharedVerticesVertexDataAnimationBinding.Dispose();
					sharedVerticesVertexDataAnimationBinding = null;
				}

				//animation
				if( animationStates != null )
				{
					// Animation state wrappers can outlive this object through callers'
					// references, so only their native pointer is cleared here.
					foreach( AnimationState animationState in animationStates.Values )
						animationState.nativeState = null;
				}

				//SubObjects
				if( subObjects != null )
				{
					foreach( SubObject subObject in subObjects )
						subObject.Release();
				}

				// The base class's Destroy runs while the native entity still exists;
				// destroyEntity then destroys it through the scene manager.
				Destroy();

				SceneManagerNative.destroyEntity( SceneManager.nativeSceneManager, impl );
				impl = null;
			}

			base.Dispose();
		}

		public Mesh Mesh
		{
			get { return mesh; }
		}

		//animation

		public AnimationState GetAnimationState( string name )
		{
			// Reading AnimationStates here triggers the one-time native enumeration; an unknown
			// name, or an entity with no states, gives null.
			if( AnimationStates == null )
				return null;
			AnimationState result;
			if( animationStates.TryGetValue( name, out result ) )
				return result;
			return null;
		}

		/// <summary>
		/// Native code calls this once per animation state. It is held in a static field, so one
		/// delegate instance serves every object and stays reachable while native code uses it.
		/// States are added by Name, so two states with the same name would make Add throw.
		/// </summary>
		static EntityInterop.getAnimationStatesDelegete getAnimationStatesDelegate = delegate( IntPtr animationStatePtr )
		   {
			   MeshObject instance = tempAnimationStatesMeshObject;

			   AnimationStateInterop* native = (AnimationStateInterop*)animationStatePtr.ToPointer();

			   if( instance.animationStates == null )
				   instance.animationStates = new Dictionary<string, AnimationState>();
			   AnimationState wrapper = new AnimationState( native, instance );
			   instance.animationStates.Add( wrapper.Name, wrapper );
		   };

		public ICollection<AnimationState> AnimationStates
		{
			get
			{
				if( !animationStatesInstantiated )
				{
					// The flag is set before enumerating, so the native query runs only once even
					// when it yields no states; a null result then stays null.
					animationStatesInstantiated = true;
					// Because of this static handoff, enumerations for two objects must not
					// overlap, for example across threads.
					tempAnimationStatesMeshObject = this;
					EntityInterop.getAnimationStates( impl, getAnimationStatesDelegate );
					tempAnimationStatesMeshObject = null;
				}

				if( animationStates != null )
					return animationStates.Values;
				return null;
			}
		}

		//

		public void SetMaterialNameForAllSubObjects( string name )
		{
			EntityInterop.setMaterialName( impl, name );
		}

		public SubObject[] SubObjects
		{
			get
			{
				if( subObjects == null )
				{
					// Built once, with one SubObject per native sub-entity; index n matches the
					// native index.
					int num = EntityInterop.getNumSubEntities( impl );
					subObjects = new SubObject[ num ];
					for( int n = 0; n < num; n++ )
					{
						SubEntityNative* native =
							(SubEntityNative*)EntityInterop.getSubEntity( impl, n );
						subObjects[ n ] = new SubObject( this, native );
					}
				}
				return subObjects;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public int _GetLastRenderedLodIndex()
		{
			return EntityInterop.getMeshLodIndex( impl );
		}

		public void SetMeshLodBias( float factor, int maxDetailIndex, int minDetailIndex )
		{
			EntityInterop.setMeshLodBias( impl, factor, maxDetailIndex, minDetailIndex );
		}

		public void SetMeshLodBias( float factor )
		{
			// Passes 0 and 99 as the detail index limits along with the factor.
			EntityInterop.setMeshLodBias( impl, factor, 0, 99 );
		}

		public SkeletonInstance Skeleton
		{
			get
			{
				if( skeletonInstance == null )
				{
					SkeletonInstanceInterop* native = (SkeletonInstanceInterop*)EntityInterop.getSkeleton( impl );
					if( native != null )
						skeletonInstance = new SkeletonInstance( native );
				}
				return skeletonInstance;
			}
		}

		[EditorBrowsable( EditorBrowsableState.Never )]
		public void _UpdateAnimation( bool forceFullUpdate )
		{
			EntityInterop._updateAnimation( impl, forceFullUpdate );
		}

		public void ShareSkeletonInstanceWith( MeshObject meshObject )
		{
			EntityInterop.shareSkeletonInstanceWith( impl, meshObject.impl );
		}

		internal override void OnLightAffecting( RenderLight light )
		{
			base.OnLightAffecting( light );

			// Removes the light from the irradiance volume lists of the entity and of each manual
			// LOD entity; reading ManualLodLevels here builds those wrappers if they do not exist
			// yet.
			EntityInterop.RemoveLightFromIrrandianceVolumeLists( impl, light.nativeLight );

			if( ManualLodLevels != null )
				foreach( ManualLodMeshObject manualLodMeshObject in ManualLodLevels )
					EntityInterop.RemoveLightFromIrrandianceVolumeLists( manualLodMeshObject.nativeObject, light.nativeLight );
		}

		public VertexData GetSharedVerticesVertexDataAnimationBinding()
		{
			if( sharedVerticesVertexDataAnimationBinding == null )
			{
				VertexDataInterop* native =
					(VertexDataInterop*)EntityInterop.getVertexDataForBinding( impl );
				// When the entity has no such vertex data, nothing is cached and a later call
				// queries again.
				if( native != null )
					sharedVerticesVertexDataAnimationBinding = new VertexData( native, false );
			}
			return sharedVerticesVertexDataAnimationBinding;
		}

		/// <summary>
		/// Set a custom bounding box.
		/// </summary>
		public void SetCustomBoundsAndRadius( Bounds bounds, float radius )
		{
			Vec3 min = bounds.Minimum;
			Vec3 max = bounds.Maximum;
			EntityInterop.setCustomBoundsAndRadius( impl, ref min, ref max, radius );

			// The scene node gets _SetForceUpdateTransform only when this object is attached to
			// one.
			if( attachedSceneNode != null )
				attachedSceneNode._SetForceUpdateTransform();
		}

		[Browsable( false )]
		public bool ThisIsSkyGeometry
		{
			get { return thisIsSkyGeometry; }
			set { thisIsSkyGeometry = value; }
		}

		public ManualLodMeshObject[] ManualLodLevels
		{
			get
			{
				// A flag, not a null check, guards the build, so a count of zero yields an empty
				// array that is built only once.
				if( !manualLodLevelsInstantiated )
				{
					int number = EntityInterop.getNumManualLodLevels( impl );
					manualLodLevels = new ManualLodMeshObject[ number ];
					for( int n = 0; n < number; n++ )
					{
						EntityInterop* native =
							(EntityInterop*)EntityInterop.getManualLodLevel( impl, n );
						ManualLodMeshObject wrapper = new ManualLodMeshObject( this, native );
						manualLodLevels[ n ] = wrapper;
					}
					manualLodLevelsInstantiated = true;
				}
				return manualLodLevels;
			}
		}


		/// <summary>
		/// Forwards to one native animation state. nativeState is cleared when the owning
		/// MeshObject is disposed, and the parent is used only to size blend masks from its
		/// skeleton.
		/// </summary>
		public class AnimationState
		{
			internal AnimationStateInterop* nativeState;

			MeshObject parent;

			//

			internal AnimationState( AnimationStateInterop* impl, MeshObject parent )
			{
				this.nativeState = impl;
				this.parent = parent;
			}

			public string Name
			{
				get { return NativeBridge.ReadOutString( AnimationStateInterop.getAnimationName( nativeState ) ); }
			}

			public float Length
			{
				get { return AnimationStateInterop.getLength( nativeState ); }
			}

			public bool Enable
			{
				get { return AnimationStateInterop.getEnabled( nativeState ); }
				set { AnimationStateInterop.setEnabled( nativeState, value ); }
			}

			public bool Loop
			{
				get { return AnimationStateInterop.getLoop( nativeState ); }
				set { AnimationStateInterop.setLoop( nativeState, value ); }
			}

			public float TimePosition
			{
				get { return AnimationStateInterop.getTimePosition( nativeState ); }
				set { AnimationStateInterop.setTimePosition( nativeState, value ); }
			}

			public float Weight
			{
				get { return AnimationStateInterop.getWeight( nativeState ); }
				set { AnimationStateInterop.setWeight( nativeState, value ); }
			}

			public bool HasEnded()
			{
				return AnimationStateInterop.hasEnded( nativeState );
			}

			public void AddTime( float time )
			{
				AnimationStateInterop.addTime( nativeState, time );
			}

			public override string ToString()
			{
				return this.Name;
			}

			//blend mask support

			public void CreateBlendMask( float initialWeight )
			{
				// Any existing mask is destroyed first. The new mask is sized by the parent
				// skeleton's bone count; for example, a skeleton with 30 bones gives
				// createBlendMask a count of 30, passed along with initialWeight.
				DestroyBlendMask();

				// Log.Fatal is reached when the parent has no skeleton.
				if( parent.Skeleton == null )
					Log.Fatal( "MeshObject: AnimationState: CreateBlendMask: No skeleton." );
				int numBonesEnabled = parent.Skeleton.Bones.Count;

				AnimationStateInterop.createBlendMask( nativeState, numBonesEnabled, initialWeight );
			}

			public void DestroyBlendMask()
			{
				AnimationStateInterop.destroyBlendMask( nativeState );
			}

			public bool HasBlendMask()
			{
				return AnimationStateInterop.hasBlendMask( nativeState );
			}

			public void SetBlendMaskEntry( int boneIndex, float weight )
			{
				AnimationStateInterop.setBlendMaskEntry( nativeState, boneIndex, weight );
			}

			public float GetBlendMaskEntry( int boneIndex )
			{
				return AnimationStateInterop.getBlendMaskEntry( nativeState, boneIndex );
			}
		}


		/// <summary>
		/// Wraps the native entity of one manual LOD level of the parent; Release only drops the
		/// pointer and the sub-object wrappers, and never destroys the native entity.
		/// </summary>
		public sealed class ManualLodMeshObject
		{
			MeshObject parent;
			internal EntityInterop* nativeObject;

			SubObject[] subObjects;

			//

			internal ManualLodMeshObject( MeshObject parent, EntityInterop* impl )
			{
				this.parent = parent;
				this.nativeObject = impl;
			}

			internal void Release()
			{
				if( nativeObject != null )
				{
					//SubObjects
					if( subObjects != null )
					{
						foreach( SubObject subObject in subObjects )
							subObject.Release();
					}

					nativeObject = null;
				}
			}

			public void SetMaterialNameForAllSubObjects( string name )
			{
				EntityInterop.setMaterialName( nativeObject, name );
			}

			public SubObject[] SubObjects
			{
				get
				{
					if( subObjects == null )
					{
						int num = EntityInterop.getNumSubEntities( nativeObject );
						subObjects = new SubObject[ num ];
						for( int n = 0; n < num; n++ )
						{
							SubEntityNative* native =
								(SubEntityNative*)EntityInterop.getSubEntity( nativeObject, n );
							// Sub-objects of a LOD level report the top-level MeshObject as their
							// Parent, not this LOD wrapper.
							subObjects[ n ] = new SubObject( parent, native );
						}
					}
					return subObjects;
				}
			}
		}


		/// <summary>
		/// Forwards to one native sub-entity; Release disposes the cached vertex data wrapper and
		/// clears the native pointer.
		/// </summary>
		public sealed class SubObject
		{
			MeshObject parent;
			internal SubEntityNative* nativeSubEntity;

			VertexData vertexDataAnimationBinding;

			/// <summary>
			/// This constructor leaves both the parent and the native pointer null.
			/// </summary>
			internal SubObject()
			{
			}

			internal SubObject( MeshObject parent, SubEntityNative* impl )
			{
				this.parent = parent;
				this.nativeSubEntity = impl;
			}

			internal void Release()
			{
				if( vertexDataAnimationBinding != null )
				{
					vertexDataAnimationBinding.Dispose();
					vertexDataAnimationBinding = null;
				}

				nativeSubEntity = null;
			}


			public MeshObject Parent
			{
				get { return parent; }
			}

			/// <summary>
			/// Gets or sets the name of the material of the sub object.
			/// </summary>
			public string MaterialName
			{
				get { return NativeBridge.ReadOutString( SubEntityNative.getMaterialName( nativeSubEntity ) ); }
				set { SubEntityNative.setMaterialName( nativeSubEntity, value ); }
			}

			public void SetCustomGpuParameter( int index, Vec4 value )
			{
				SubEntityNative.setCustomParameter( nativeSubEntity, index, ref value );
			}

			public void SetLightmap( Texture lightmap, Vec4 lightmapUVTransform )
			{
				// A null lightmap passes a null native handle.
				SubEntityNative.setLightmap( nativeSubEntity, lightmap != null ? lightmap.nativeHandle : null,
					ref lightmapUVTransform );
			}

			public VertexData GetVertexDataAnimationBinding()
			{
				// Cached only after native code returns a pointer; a null result is queried again
				// on the next call.
				if( vertexDataAnimationBinding == null )
				{
					VertexDataInterop* native =
						(VertexDataInterop*)SubEntityNative.getVertexDataForBinding( nativeSubEntity );
					if( native != null )
						vertexDataAnimationBinding = new VertexData( native, false );
				}
				return vertexDataAnimationBinding;
			}

			public bool AllowFrustumGlobalClipPlanes
			{
				get { return SubEntityNative.getAllowFrustumGlobalClipPlanes( nativeSubEntity ); }
				set { SubEntityNative.setAllowFrustumGlobalClipPlanes( nativeSubEntity, value ); }
			}
		}
	}
}
