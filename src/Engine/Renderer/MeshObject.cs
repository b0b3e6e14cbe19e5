/*
 * Wraps one native mesh entity in a scene and gives managed access to its animation states,
 * sub-objects, skeleton, manual detail levels and vertex data for animation binding. Each of these
 * wrappers is built on first access and cached, so repeated calls return the same objects. Dispose
 * walks those caches in a fixed order, cutting each wrapper loose from native memory, and then
 * destroys the native entity through the scene manager. Animation states are gathered by a native
 * enumeration that calls back into a static method, with a static field carrying the object being
 * filled.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents an instance of a <see cref="Mesh"/>.
	/// </summary>
	public sealed unsafe class MeshObject : MovableObject
	{
        /// <summary>
        /// Dispose sets this to null, so later Dispose calls skip the native teardown.
        /// </summary>
        C.MeshObject* nativePointer;

		Mesh mesh;

		/// <summary>
		/// Kept as a separate flag because a mesh without animations leaves animationStates null,
		/// yet the native enumeration should still run only once.
		/// </summary>
		bool cachedAnimationStates;

        Dictionary<string, AnimationState> animationStates;

        SubObject[] subObjects;

        SkeletonInstance skeleton;

        /// <summary>
        /// The base class is initialised with the native entity viewed as a movable object.
        /// </summary>
        internal MeshObject( C.MeshObject* nativePointer, Mesh mesh )
        {
            this.nativePointer = nativePointer;
            this.mesh = mesh;

            //set cache values
            Init2( (C.MovableObject*)C.MeshObject.castToMovableObject( nativePointer ), MovableTypes.MeshObject );
        }

        public override void Dispose()
		{
            if( nativePointer != null )
            {
                // Disposing after the renderer world has shut down is reported through Log.Fatal.
                if( RendererWorld.Instance == null )
                    Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", System.Reflection.MethodBase.GetCurrentMethod().Name );

                // Detail level wrappers, vertex data, animation states and sub-objects are
                // released before the native entity is destroyed, since they all point into it.
                if( manualLodsCache != null )
                {
                    foreach( var l in manualLodsCache )
                        l.Shutdown();
                    manualLodsCache = null;
                }

                if( attachedVertexData != null )
                {
                    attachedVertexData.Dispose();
                    attachedVertexData = null;
                }

                //destroy AnimationState
                if( animationStates != null )
                {
                    // Animation state wrappers are detached rather than destroyed, so a caller
                    // still holding one keeps a wrapper whose native pointer is null.
                    foreach( AnimationState s in animationStates.Values )
                        s.nativePointer = null;
                }

                if( subObjects != null )
                {
                    foreach( var so in subObjects )
                        so.Shutdown();
                }

                // The base-class teardown runs before destroyEntity, while the native pointer is
                // still set.
                Shutdown2();

                C.SceneManager.destroyEntity( SceneManager.nativePointer, nativePointer );
                nativePointer = null;
            }

			// Runs whether or not the native part had already been released.
			base.Dispose();
		}

		public Mesh Mesh
		{
			get { return mesh; }
		}

		public AnimationState GetAnimationState( string name )
		{
			// Reading AnimationStates fills the cache first. The lookup is case-sensitive and
			// returns null when the mesh has no states or none has this name.
			if( AnimationStates == null )
				return null;
			AnimationState state;
            if( animationStates.TryGetValue( name, out state ) )
				return state;
			return null;
		}

        /// <summary>
        /// Held in a static field so the delegate handed to native code stays referenced for as
        /// long as the type is loaded.
        /// </summary>
        static C.MeshObject.getAnimationStatesDelegete getAnimationStatesTemp = new C.MeshObject.getAnimationStatesDelegete( GetAnimationStatesEnumeratorCallback );
		/// <summary>
		/// Holds the object being filled only while the native enumeration in AnimationStates runs,
		/// so two enumerations must not overlap.
		/// </summary>
		static MeshObject getAnimationStatesTempMeshObject;
        /// <summary>
        /// Native code calls this once per animation state. It creates the dictionary on the first
        /// state and adds a wrapper keyed by the state's name; a repeated name would make Add
        /// throw.
        /// </summary>
        static void GetAnimationStatesEnumeratorCallback( IntPtr animationState )
		{
			MeshObject meshObject = getAnimationStatesTempMeshObject;

			C.AnimationState* p = (C.AnimationState*)animationState.ToPointer();

			//collection initialization
            if( meshObject.animationStates == null )
			{
                meshObject.animationStates = new Dictionary<string, AnimationState>();
			}

			AnimationState v = new AnimationState( p, meshObject );
			meshObject.animationStates.Add( v.Name, v );
		}

		public ICollection<AnimationState> AnimationStates
		{
			get
			{
				if( !cachedAnimationStates )
				{
					// Set before enumerating, so even an empty result is never queried again.
					cachedAnimationStates = true;

					//initialize cache here
					getAnimationStatesTempMeshObject = this;
                    C.MeshObject.getAnimationStates( nativePointer, getAnimationStatesTemp );
					getAnimationStatesTempMeshObject = null;
				}
                if( animationStates != null )
                    return animationStates.Values;
                // Returns null, not an empty collection, when the native entity reported no
                // states.
                return null;
			}
		}

		public void SetMaterialNameForAllSubObjects( string name )
		{
            // Applies one material to every sub-entity on the native side. Cached SubObject
            // wrappers read their material name from native code, so they see the change.
            C.MeshObject.setMaterialName( nativePointer, name );
		}

		public SubObject[] SubObjects
		{
			get
			{
				// Built once; the sub-entity count is taken at the first access and not read
				// again.
				if( subObjects == null )
				{
                    int count = C.MeshObject.getNumSubEntities( nativePointer );
                    subObjects = new SubObject[ count ];
                    for( int n = 0; n < count; n++ )
                    {
                        C.SubEntity* p = (C.SubEntity*)C.MeshObject.getSubEntity( nativePointer, n );
                        subObjects[ n ] = new SubObject( this, p );
                    }
                }
                return subObjects;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public int _GetLastRenderedLodIndex()
		{
            // Returns the index of the mesh detail level that the native entity last used.
            return C.MeshObject.getMeshLodIndex( nativePointer );
		}

		public void SetMeshLodBias( float factor, int maxDetailIndex, int minDetailIndex )
		{
            C.MeshObject.setMeshLodBias( nativePointer, factor, maxDetailIndex, minDetailIndex );
		}

		public void SetMeshLodBias( float factor )
		{
			// Forwards the factor with maxDetailIndex 0 and minDetailIndex 99.
			SetMeshLodBias( factor, 0, 99 );
		}

		/// <summary>
		/// Gets the skeleton associated with this instance, if any.
		/// </summary>
		public SkeletonInstance Skeleton
		{
			get
			{
				// A missing skeleton is not cached, so each access asks native code again until
				// one exists.
				if( skeleton == null )
				{
                    C.SkeletonInstance* p = (C.SkeletonInstance*)C.MeshObject.getSkeleton( nativePointer );
                    if( p == null )
						return null;
					skeleton = new SkeletonInstance( p );
				}
				return skeleton;
			}
		}

		[EditorBrowsable(EditorBrowsableState.Never)]
        public void _UpdateAnimation( bool forceFullUpdate )
		{
            C.MeshObject._updateAnimation( nativePointer, forceFullUpdate );
		}

		public void ShareSkeletonInstanceWith( MeshObject meshObject )
		{
            // Passes both native entities as they are. The other object must not be disposed yet,
            // or its pointer is null.
            C.MeshObject.shareSkeletonInstanceWith( nativePointer, meshObject.nativePointer );
		}

        internal override void RemoveLightFromCache( RenderLight rLight )
        {
            base.RemoveLightFromCache( rLight );

            // The light must also leave the irradiance volume lists of each manual detail level.
            // Reading ManualLodLevels builds those wrappers first if needed.
            C.MeshObject.RemoveLightFromIrrandianceVolumeLists( nativePointer, rLight.nativePointer );
            if( ManualLodLevels != null )
                foreach( MeshObject.ManualLodMeshObject o in ManualLodLevels )
                    C.MeshObject.RemoveLightFromIrrandianceVolumeLists( o.nativePointer, rLight.nativePointer );
        }

        VertexData attachedVertexData;

        /// <summary>
        /// Cached after the first non-null native result and disposed by Dispose. While native code
        /// returns null, each call asks again.
        /// </summary>
        public VertexData GetSharedVerticesVertexDataAnimationBinding()
        {
            if( attachedVertexData == null )
            {
                C.VertexData* pointer = (C.VertexData*)C.MeshObject.getVertexDataForBinding( nativePointer );
                if( pointer != null )
                    attachedVertexData = new VertexData( pointer, false );
            }
            return attachedVertexData;
        }

		public void SetCustomBoundsAndRadius( Bounds bounds, float radius )
		{
			// Native code takes the box as two separate corner vectors.
			Vec3 bounds1 = bounds.Minimum;
			Vec3 bounds2 = bounds.Maximum;
            C.MeshObject.setCustomBoundsAndRadius( nativePointer, ref bounds1, ref bounds2, radius );

			// Refreshes the managed bounds helper, when one is set, so that it matches the new
			// custom bounds.
			if( BoundsCalculated != null )
				BoundsCalculated.UpdateBounds();
		}

		/// <summary>
		/// Purely managed flag; nothing in this class passes it to native code.
		/// </summary>
		bool thisIsSkyGeometry;

		[Browsable(false)]
		public bool ThisIsSkyGeometry
		{
			get { return thisIsSkyGeometry; }
			set { thisIsSkyGeometry = value; }
		}

        /// <summary>
        /// Kept separate from the array because a mesh with no detail levels yields an empty array,
        /// which should still count as built.
        /// </summary>
        bool manualLodsCacheCreated;
        ManualLodMeshObject[] manualLodsCache;
        /// <summary>
        /// Gets the level of detail objects.
        /// </summary>
        public ManualLodMeshObject[] ManualLodLevels
        {
            get
            {
                if( !manualLodsCacheCreated )
                {
                    int lodsCount = C.MeshObject.getNumManualLodLevels( nativePointer );
                    manualLodsCache = new ManualLodMeshObject[ lodsCount ];

                    for( int lodNum = 0; lodNum < lodsCount; lodNum++ )
                    {
                        // Each level is a native mesh entity of its own, wrapped with this object
                        // as its parent.
                        C.MeshObject* meshObj = (C.MeshObject*)C.MeshObject.getManualLodLevel( nativePointer, lodNum );
                        ManualLodMeshObject manualLodMeshObject = new ManualLodMeshObject( this, meshObj );
                        manualLodsCache[ lodNum ] = manualLodMeshObject;
                    }

                    manualLodsCacheCreated = true;
                }

                return manualLodsCache;
            }
        }

        /// <summary>
        /// Represents an animation state for a meshes.
        /// </summary>
        public class AnimationState
        {
            /// <summary>
            /// Cleared by the owning MeshObject's Dispose; all members below reach native code
            /// through this pointer.
            /// </summary>
            internal C.AnimationState* nativePointer;

            MeshObject meshObject;

            internal AnimationState( C.AnimationState* nativePointer, MeshObject meshObject )
            {
                this.nativePointer = nativePointer;
				this.meshObject = meshObject;
			}

			public string Name
			{
				get
				{
                    return C.NativeString.ToManaged( C.AnimationState.getAnimationName( nativePointer ) );
				}
			}

			public float Length
			{
				get
				{
                    return C.AnimationState.getLength( nativePointer );
				}
			}

			public bool Enable
			{
				get
				{
                    return C.AnimationState.getEnabled( nativePointer );
                }
				set
				{
                    C.AnimationState.setEnabled( nativePointer, value );
				}
			}

			public bool Loop
			{
				get
				{
                    return C.AnimationState.getLoop( nativePointer );
				}
				set
				{
                    C.AnimationState.setLoop( nativePointer, value );
				}
			}

			public float TimePosition
			{
				get
				{
                    return C.AnimationState.getTimePosition( nativePointer );
				}
				set
				{
                    C.AnimationState.setTimePosition( nativePointer, value );
				}
			}

			public float Weight
			{
				get
				{
                    return C.AnimationState.getWeight( nativePointer );
				}
				set
				{
                    C.AnimationState.setWeight( nativePointer, value );
				}
			}

			public bool HasEnded()
			{
                return C.AnimationState.hasEnded( nativePointer );
			}

			public void AddTime( float time )
			{
                C.AnimationState.addTime( nativePointer, time );
			}

			public override string ToString()
			{
				return Name;
			}

			/// <summary>
			/// Any existing mask is destroyed first. The new mask has one entry per skeleton bone,
			/// each starting at initialWeight, so with 30 bones the boneIndex range for the mask
			/// entry methods is 0 to 29. A MeshObject without a skeleton is reported through
			/// Log.Fatal.
			/// </summary>
			public void CreateBlendMask( float initialWeight )
			{
				DestroyBlendMask();

				//check skeleton
				if( meshObject.Skeleton == null )
					Log.Fatal( "MeshObject: AnimationState: CreateBlendMask: No skeleton." );

				int size = meshObject.Skeleton.Bones.Count;
                C.AnimationState.createBlendMask( nativePointer, size, initialWeight );
            }

            public void DestroyBlendMask()
            {
                C.AnimationState.destroyBlendMask( nativePointer );
			}

			public bool HasBlendMask()
			{
                return C.AnimationState.hasBlendMask( nativePointer );
			}

            public void SetBlendMaskEntry( int boneIndex, float weight )
            {
                C.AnimationState.setBlendMaskEntry( nativePointer, boneIndex, weight );
            }

            public float GetBlendMaskEntry( int boneIndex )
            {
                return C.AnimationState.getBlendMaskEntry( nativePointer, boneIndex );
			}
		}

        /// <summary>
        /// Represents an instance of a level of detail child model for a <see cref="Mesh"/>.
        /// </summary>
        public sealed unsafe class ManualLodMeshObject
        {
            MeshObject parent;
            /// <summary>
            /// Sub-object wrappers for this level, built on first access.
            /// </summary>
            SubObject[] subObjects;

            internal C.MeshObject* nativePointer;

            internal ManualLodMeshObject( MeshObject parent, C.MeshObject* nativePointer )
            {
                this.parent = parent;
                this.nativePointer = nativePointer;
            }

            /// <summary>
            /// Releases only the managed wrappers; the native level entity is not destroyed here.
            /// </summary>
            internal void Shutdown()
            {
                if( nativePointer != null )
                {
                    if( subObjects != null )
                    {
                        foreach( var so in subObjects )
                            so.Shutdown();
                    }

                    nativePointer = null;
                }
            }

            public void SetMaterialNameForAllSubObjects( string name )
            {
                C.MeshObject.setMaterialName( nativePointer, name );
            }

            public SubObject[] SubObjects
            {
                get
                {
                    if( subObjects == null )
                    {
                        int count = C.MeshObject.getNumSubEntities( nativePointer );
                        subObjects = new SubObject[ count ];
                        for( int n = 0; n < count; n++ )
                        {
                            C.SubEntity* p = (C.SubEntity*)C.MeshObject.getSubEntity( nativePointer, n );
                            // Sub-objects of a detail level report the main MeshObject, not this
                            // level, as their Parent.
                            subObjects[ n ] = new SubObject( parent, p );
                        }
                    }
                    return subObjects;
                }
            }
        }

        /// <summary>
        /// Represents an instance of an mesh model.
        /// </summary>
        public sealed unsafe class SubObject
        {
            MeshObject parent;

            internal C.SubEntity* nativePointer;

            VertexData attachedVertexData;

            /// <summary>
            /// Leaves both the parent and the native pointer null.
            /// </summary>
            internal SubObject() { }

            internal SubObject( MeshObject parent, C.SubEntity* nativePointer )
            {
                this.parent = parent;
                this.nativePointer = nativePointer;
            }

            /// <summary>
            /// Disposes the cached binding vertex data and detaches from the native sub-entity; the
            /// owner's teardown calls this.
            /// </summary>
            internal void Shutdown()
            {
                if( attachedVertexData != null )
                {
                    attachedVertexData.Dispose();
                    attachedVertexData = null;
                }

                nativePointer = null;
            }

            public MeshObject Parent
            {
                get { return parent; }
            }

            public string MaterialName
            {
                get
                {
                    return C.NativeString.ToManaged( C.SubEntity.getMaterialName( nativePointer ) );
                }
                set
                {
                    C.SubEntity.setMaterialName( nativePointer, value );
                }
            }

            public void SetCustomGpuParameter( int index, Vec4 value )
            {
                C.SubEntity.setCustomParameter( nativePointer, index, ref value );
            }

            public void RemoveCustomGpuParameter( int index )
            {
                C.SubEntity.removeCustomParameter( nativePointer, index );
            }

            public void SetLightmap( Texture lightmap, Vec4 lightmapUVTransform )
            {
                // A null texture is passed to native code as a null pointer.
                C.SubEntity.setLightmap( nativePointer, lightmap != null ? (void*)lightmap.nativePointer : null, ref lightmapUVTransform );
            }

            /// <summary>
            /// Cached like the MeshObject version: kept after the first non-null result and
            /// disposed in Shutdown.
            /// </summary>
            public VertexData GetVertexDataAnimationBinding()
            {
                if( attachedVertexData == null )
                {
                    C.VertexData* pointer = (C.VertexData*)C.SubEntity.getVertexDataForBinding( nativePointer );
                    if( pointer != null )
                        attachedVertexData = new VertexData( pointer, false );
                }
                return attachedVertexData;
            }

            public bool AllowFrustumGlobalClipPlanes
            {
                get { return C.SubEntity.getAllowFrustumGlobalClipPlanes( nativePointer ); }
                set { C.SubEntity.setAllowFrustumGlobalClipPlanes( nativePointer, value ); }
            }

            /// <summary>
            /// Managed copy of the priority, starting at 100; the getter reads this copy rather
            /// than native code.
            /// </summary>
            int transparentObjectSortPriority = 100;
            public int TransparentObjectSortPriority
            {
                get { return transparentObjectSortPriority; }
                set
                {
                    // Setting the current value again makes no native call.
                    if( transparentObjectSortPriority == value )
                        return;
                    transparentObjectSortPriority = value;
                    C.SubEntity.setTransparentObjectSortPriority( nativePointer, transparentObjectSortPriority );
                }
            }
        }
	}
}
