/*
 * Wraps one native StaticMeshRenderable and keeps its managed state (transform, bounds, material,
 * geometry, visibility and shadow flags) in step with it. The constructor builds the spatial
 * transform, creates the native object and pushes bounds, material and geometry to it. It then
 * registers the object in the SceneManager's static mesh set and scene graph. While a frame
 * renders, _AddToCurrentRenderQueue decides per camera whether to enqueue the native renderable:
 * it filters by shadow-caster flag, by squared distance to the bounds, and by user handlers, then
 * sets affecting lights. Dispose undoes the registrations, releases owned geometry and deletes the
 * native object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Reflection;
using Engine.MathEx;
using Engine.Utils;
using OgreInterop2;

namespace Engine.Renderer
{
    /// <summary>
    /// Represents scene object mesh.
    /// </summary>
    public sealed unsafe class StaticMeshObject : IDisposable, _ISceneObject
    {
        /// <summary>
        /// Geometry currently handed to the native renderable; the old buffers are disposed on
        /// replacement only when disposeGeometry is set.
        /// </summary>
        internal VertexData vertexData;
        internal IndexData indexData;
        /// <summary>
        /// Ownership flag for vertexData and indexData. It is assigned only after the constructor's
        /// first SetVertexIndexData, but nothing is disposed there anyway because both fields start
        /// out null.
        /// </summary>
        bool disposeGeometry;
        internal bool castShadows;
        bool visible = true;
        internal bool useStaticLighting;
        /// <summary>
        /// The transform is fixed at construction; these fields are only read back through getters
        /// and never resent to the native object.
        /// </summary>
        Vec3 position;
        Quat rotation;
        Vec3 scale;
        Material material;
        RenderQueueGroups renderQueueGroup = RenderQueueGroups.Main;
        Technique forceTechnique;
        /// <summary>
        /// World-space box used by both distance tests and as the key passed to the scene graph.
        /// </summary>
        Bounds bounds;
        bool allowSceneManagementCulling = true;
        /// <summary>
        /// Its IsPushed state tells whether the object is currently inside the scene graph, which
        /// Dispose and AllowSceneManagementCulling check before adding or removing.
        /// </summary>
        _SceneObjectData sceneData = new _SceneObjectData( _SceneObjectGroups.StaticMeshObject );
        object userData;
        object _internalUserData;

        /// <summary>
        /// A distance of 0 means no limit. The squared copies are kept so the per-frame tests can
        /// compare against GetDistanceSquared without a square root.
        /// </summary>
        float renderingDistance;
        float renderingDistanceSquared;
        float renderingDistanceForShadows;
        float renderingDistanceForShadowsSquared;
        int mapWalkGetSceneObjectsCounter;

        /// <summary>
        /// Null once Dispose has run; several setters test it so they become no-ops on a disposed
        /// object.
        /// </summary>
        internal unsafe StaticMeshRenderable* nativeHandle;
        public delegate void AddToRenderQueueDelegate( StaticMeshObject staticMeshObject, Camera camera, ref bool allowRender );
        event AddToRenderQueueDelegate addToRenderQueue;

        /// <summary>
        /// The steps run in order: create the native object, attach the edge list, set bounds and
        /// material, attach geometry, then register. Bounds must be set before registration because
        /// the scene graph is given Bounds.
        /// </summary>
        internal StaticMeshObject( Bounds worldBounds, Vec3 position, Quat rotation, Vec3 scale,
            Material material, VertexData vertexData, IndexData indexData, bool disposeGeometry, IntPtr edgeList )
        {
            this.position = position;
            this.rotation = rotation;
            this.scale = scale;

            QuaternionData spatialRotationPart;
            QuaternionData.CopyFromQuat( ref rotation, out spatialRotationPart );

            Mat4 spatialTransform;
            // An exact identity is used when nothing is transformed, avoiding a computed matrix.
            // For example, position (0,0,0), identity rotation and scale (1,1,1) give
            // Mat4.Identity. Any other case gives rotation times scale with position as the
            // translation.
            if( position != Vec3.Zero || rotation != Quat.Identity || scale != new Vec3( 1, 1, 1 ) )
                spatialTransform = new Mat4( rotation.ToMat3() * Mat3.FromScale( scale ), position );
            else
                spatialTransform = Mat4.Identity;

            Matrix4Data m;
            Matrix4Data.CopyFromMat4( ref spatialTransform, out m );

            // Every later StaticMeshRenderable call in the constructor needs this handle, so the
            // native object is created first.
            nativeHandle = (StaticMeshRenderable*)StaticMeshRenderable.New( RendererWorld.NativeRoot, ref position, ref spatialRotationPart, ref m );
            if( edgeList != IntPtr.Zero )
                StaticMeshRenderable.SetEdgeList( nativeHandle, edgeList );

            SetWorldBounds( ref worldBounds );
            // The material field starts null, so a null argument returns early in the setter with
            // no native call; a non-null, non-disposed one goes to SetMaterial.
            Material = material;

            // castShadows is still false here, so no edge list is precalculated during
            // construction; the edgeList argument is the only edge data set at this point.
            SetVertexIndexData( vertexData, indexData );
            this.disposeGeometry = disposeGeometry;

            SceneManager.Instance.staticMeshObjectSet.Add( this );
            SceneManager.Instance._SceneGraph.AddObject( this, Bounds );
        }

        public void Dispose()
        {
            // Disposing twice is harmless because the whole body is skipped once nativeHandle is
            // null.
            if( nativeHandle != null )
            {
                if( RendererWorld.Instance == null )
                    Log.Fatal( "Renderer: Dispose after Shutdown: {0}()", MethodInfo.GetCurrentMethod().Name );

                // When culling is disabled the object is not in the scene graph but in
                // noCullingStaticMeshObjectSet, so removal from the graph is conditional.
                if( sceneData.IsPushed )
                    SceneManager.Instance._SceneGraph.RemoveObject( this );

                SceneManager.Instance.noCullingStaticMeshObjectSet.Remove( this );
                SceneManager.Instance.staticMeshObjectSet.Remove( this );

                addToRenderQueue = null;

                // Dispose releases owned geometry through the normal path (dispose only if
                // disposeGeometry) and detaches the buffers natively before the native object is
                // deleted.
                SetVertexIndexData( null, null );

                StaticMeshRenderable.Delete( nativeHandle );
                nativeHandle = null;
            }
            GC.SuppressFinalize( this );
        }

        public Bounds Bounds
        {
            get { return bounds; }
        }

        /// <summary>
        /// Returns the squared distance from a point to the nearest point of an axis-aligned box,
        /// with 0 when the point is inside. Each axis adds the square of the amount the point lies
        /// outside it. For example, box (0,0,0)-(2,2,2) and point (5,1,-1) give 3²+0+1² = 10.
        /// </summary>
        static float GetDistanceSquared( ref Bounds box, Vec3 point )
        {
            float ret = 0;
            float val;

            if( point.X < box.Minimum.X )
            {
                val = box.Minimum.X - point.X;
                ret += val * val;
            }
            else if( point.X > box.Maximum.X )
            {
                val = point.X - box.Maximum.X;
                ret += val * val;
            }

            if( point.Y < box.Minimum.Y )
            {
                val = box.Minimum.Y - point.Y;
                ret += val * val;
            }
            else if( point.Y > box.Maximum.Y )
            {
                val = point.Y - box.Maximum.Y;
                ret += val * val;
            }

            if( point.Z < box.Minimum.Z )
            {
                val = box.Minimum.Z - point.Z;
                ret += val * val;
            }
            else if( point.Z > box.Maximum.Z )
            {
                val = point.Z - box.Maximum.Z;
                ret += val * val;
            }

            return ret;
        }

        internal bool IsWithinRenderingDistance( Camera camera )
        {
            // The check is skipped when the distance is 0. With a distance of 10 (squared 100),
            // bounds at squared distance 101 reject the object and 100 keeps it.
            if( renderingDistance != 0 )
                if( GetDistanceSquared( ref bounds, camera.DerivedPosition ) > renderingDistanceSquared )
                    return false;
            return true;
        }

        internal bool IsWithinShadowDistance( Camera camera2 )
        {
            // The same rule as IsWithinRenderingDistance, but it uses the shadow limit and is
            // evaluated against whichever camera the caller passes.
            if( renderingDistanceForShadows != 0 )
                if( GetDistanceSquared( ref bounds, camera2.DerivedPosition ) > renderingDistanceForShadowsSquared )
                    return false;
            return true;
        }

        /// <summary>
        /// Returns true only if the renderable was enqueued. The checks run from cheapest to most
        /// costly: shadow-caster flag, distance, user handlers, light gathering, enqueue.
        /// </summary>
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool _AddToCurrentRenderQueue( Camera camera, bool onlyShadowCasters, bool irradianceVolume,
            ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo, RenderLight[] affectingLights )
        {
            // In a shadow-casters-only pass, objects with castShadows off are rejected before
            // anything else.
            if( onlyShadowCasters && !castShadows )
                return false;

            //render distance
            if( camera.IsForShadowMapGeneration() )
            {
                // For a shadow map camera the shadow distance is measured from the camera
                // currently being updated, not from the shadow camera itself.
                Camera mainCamera = SceneManager.Instance.CurrentUpdatingCamera;
                if( !IsWithinShadowDistance( mainCamera ) )
                    return false;
            }
            else
            {
                if( !IsWithinRenderingDistance( camera ) )
                    return false;
            }

            //allow render
            bool allowRender = true;
            // Handlers run only for objects that passed distance culling. They share one ref flag,
            // so any handler can veto and later handlers see the earlier result.
            if( addToRenderQueue != null )
                addToRenderQueue( this, camera, ref allowRender );
            if( !allowRender )
                return false;

            //get affecting lights
            if( !camera.IsForShadowMapGeneration() )
            {
                // Lights are gathered only for a normal camera and a live material with a lit
                // pass. Otherwise the native light list is reset to empty through
                // SetAffectingLights(null, 0).
                if( material != null && !material.IsDisposed() && material.HasPassWithEnabledLighting() )
                    RendererWorld.Instance.LowLevelMethods.OnSceneManagementGetAffectingLightsForObject( camera, affectingLights, this );
                else
                    SetAffectingLights( null, 0 );
            }
            else
                SetAffectingLights( null, 0 );

            //add
            StaticMeshRenderable.addToCurrentRenderQueue( nativeHandle, irradianceVolume, ref irradianceVolumeCellLightsInfo );
            // The per-frame statistic counts only objects that actually reached the queue.
            RendererWorld.Instance.perFrameStatistics.CountStaticMeshObject();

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

        /// <summary>
        /// Sets the vertex and the index buffers of this scene object. 
        /// </summary>
        /// <param name="newVertexData">The list of vertices that will be used in the scene object.</param>
        /// <param name="newIndexData">The list of indices that will be used in the scene object.</param>
        public void SetVertexIndexData( VertexData newVertexData, IndexData newIndexData )
        {
            // Assigning the same pair again skips the native call and any edge list recalculation.
            if( vertexData == newVertexData && indexData == newIndexData )
                return;

            // Each buffer is replaced independently, so changing only the index data leaves the
            // vertex data untouched.
            if( vertexData != newVertexData )
            {
                if( disposeGeometry && vertexData != null )
                    vertexData.Dispose();
                vertexData = newVertexData;
            }
            if( indexData != newIndexData )
            {
                if( disposeGeometry && indexData != null )
                    indexData.Dispose();
                indexData = newIndexData;
            }

            // The native side always receives the current pair, including nulls, which is how
            // Dispose detaches geometry.
            StaticMeshRenderable.SetVertexIndexData( nativeHandle,
                ( vertexData != null ) ? vertexData.nativeHandle : null,
                ( indexData != null ) ? indexData.NativePtr : null );

            // The edge list is rebuilt only when stencil shadows are active, the object casts
            // shadows, and both buffers exist.
            if( SceneManager.Instance.IsShadowTechniqueStencilBased() && castShadows && vertexData != null && indexData != null )
                PreCalculateEdgeList();
        }

        /// <summary>
        /// Sets new a world bounding box of the object.
        /// </summary>
        /// <param name="worldBounds">New world bounding box.</param>
        public void UpdateBounds( Bounds worldBounds )
        {
            // Cleared bounds are fatal here. The native bounds and the scene graph entry are both
            // updated from the new box.
            if( worldBounds.IsCleared() )
                Log.Fatal( "StaticMeshObject: UpdateBounds: Invalid bounds." );

            SetWorldBounds( ref worldBounds );
            SceneManager.Instance._SceneGraph.UpdateObject( this, Bounds );
        }

        public Material Material
        {
            get { return material; }
            set
            {
                if( material == value )
                    return;
                material = value;

                // A disposed material is treated like null and resets the native material instead
                // of passing a dead native pointer.
                if( material != null && !material.IsDisposed() )
                    StaticMeshRenderable.SetMaterial( nativeHandle, material.nativeMaterial );
                else
                    StaticMeshRenderable.ResetMaterial( nativeHandle );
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

        public Technique ForceTechnique
        {
            get { return forceTechnique; }
            set
            {
                if( forceTechnique == value )
                    return;
                forceTechnique = value;
                // A null technique is passed as a null native pointer.
                StaticMeshRenderable.SetForceTechnique( nativeHandle, forceTechnique != null ? forceTechnique.nativeHandle : null );
            }
        }

        /// <summary>
        /// Determines whether render this SceneObject or not.
        /// </summary>
        public event AddToRenderQueueDelegate AddToRenderQueue
        {
            add { addToRenderQueue += value; }
            remove { addToRenderQueue -= value; }
        }

        /// <summary>
        /// An object can be associated by the user with the scene object.
        /// </summary>
        public object UserData
        {
            get { return userData; }
            set { userData = value; }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public object _InternalUserData
        {
            get { return _internalUserData; }
            set { _internalUserData = value; }
        }

        /// <summary>
        /// Passed straight to native with no managed copy, so there is no getter for it.
        /// </summary>
        public void SetCustomGpuParameter( int index, Vec4 value )
        {
            StaticMeshRenderable.SetCustomParameter( nativeHandle, index, ref value );
        }

        public RenderOperationType RenderOperationType
        {
            // Not cached; every get and set is a native call.
            get { return StaticMeshRenderable.GetRenderOperationType( nativeHandle ); }
            set { StaticMeshRenderable.SetRenderOperationType( nativeHandle, value ); }
        }

        public RenderQueueGroups RenderQueueGroup
        {
            get { return renderQueueGroup; }
            set
            {
                if( renderQueueGroup == value )
                    return;
                renderQueueGroup = value;
                StaticMeshRenderable.SetRenderQueueGroup( nativeHandle, renderQueueGroup );
            }
        }

        [Browsable( false )]
        [EditorBrowsable( EditorBrowsableState.Never )]
        public bool AllowSceneManagementCulling
        {
            get { return allowSceneManagementCulling; }
            set
            {
                // Turning culling off moves the object from the scene graph into
                // noCullingStaticMeshObjectSet, and turning it on moves it back. The IsPushed
                // checks prevent adding to or removing from the graph twice.
                if( allowSceneManagementCulling == value )
                    return;
                allowSceneManagementCulling = value;

                if( allowSceneManagementCulling )
                {
                    SceneManager.Instance.noCullingStaticMeshObjectSet.Remove( this );

                    if( !sceneData.IsPushed )
                        SceneManager.Instance._SceneGraph.AddObject( this, Bounds );
                }
                else
                {
                    SceneManager.Instance.noCullingStaticMeshObjectSet.Add( this );

                    if( sceneData.IsPushed )
                        SceneManager.Instance._SceneGraph.RemoveObject( this );
                }
            }
        }

        public bool CastShadows
        {
            get { return castShadows; }
            set
            {
                if( castShadows == value )
                    return;
                castShadows = value;

                if( nativeHandle != null )
                    StaticMeshRenderable.SetCastShadows( nativeHandle, castShadows );

                // Enabling shadows triggers the same edge list precalculation condition as
                // SetVertexIndexData.
                if( SceneManager.Instance.IsShadowTechniqueStencilBased() && castShadows && vertexData != null && indexData != null )
                    PreCalculateEdgeList();
            }
        }

        public bool UseStaticLighting
        {
            get { return useStaticLighting; }
            set
            {
                // Unlike the other setters there is no equality check, so every assignment is
                // forwarded to native.
                useStaticLighting = value;
                if( nativeHandle != null )
                    StaticMeshRenderable.SetUseStaticLighting( nativeHandle, useStaticLighting );
            }
        }

        public bool Visible
        {
            get { return visible; }
            set
            {
                if( visible == value )
                    return;
                visible = value;

                if( nativeHandle != null )
                    StaticMeshRenderable.SetVisible( nativeHandle, visible );
            }
        }

        public void SetLightmap( Texture lightmap, Vec4 lightmapUVTransform )
        {
            StaticMeshRenderable.SetLightmap( nativeHandle, ( lightmap != null ) ? lightmap.nativeHandle : null, ref lightmapUVTransform );
        }

        /// <summary>
        /// Stores the box and sends its minimum, maximum and computed center to native.
        /// </summary>
        void SetWorldBounds( ref Bounds bounds )
        {
            this.bounds = bounds;

            Vec3 minimum = bounds.Minimum;
            Vec3 maximum = bounds.Maximum;
            Vec3 cnt = bounds.GetCenter();
            StaticMeshRenderable.SetBoundsAndCenter( nativeHandle, ref minimum, ref maximum, ref cnt );
        }

        internal void RemoveLightFromIrradianceVolumes( RenderLight light )
        {
            // Does nothing after Dispose.
            if( nativeHandle != null )
                StaticMeshRenderable.RemoveLightFromIrrandianceVolumeLists( nativeHandle, light.nativeLight );
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public _SceneObjectData _SceneData
        {
            get { return sceneData; }
        }

        [EditorBrowsable( EditorBrowsableState.Never )]
        public int _MapWalkGetSceneObjectsCounter
        {
            get { return mapWalkGetSceneObjectsCounter; }
            set { mapWalkGetSceneObjectsCounter = value; }
        }

        public float RenderingDistance
        {
            get { return renderingDistance; }
            set
            {
                if( renderingDistance == value )
                    return;
                renderingDistance = value;
                // Any nonzero value enables the limit. Because the value is squared, -10 filters
                // the same as 10.
                renderingDistanceSquared = renderingDistance * renderingDistance;
            }
        }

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

        public void PreCalculateEdgeList()
        {
            StaticMeshRenderable.PreCalculateEdgeList( nativeHandle );
        }

        /// <summary>
        /// With count 0, IntPtr.Zero is passed. Otherwise the first count entries of array (which
        /// must hold at least count items) are copied as native light pointers into a buffer
        /// obtained from RendererWorld.
        /// </summary>
        public void SetAffectingLights( RenderLight[] array, int count )
        {
            Light2** nativeArray = null;
            if( count != 0 )
            {
                nativeArray = RendererWorld.Instance.GetAffectingLightsArrayBeforeAnyUsage( count );
                for( int n = 0; n < count; n++ )
                    nativeArray[ n ] = array[ n ].nativeLight;
            }

            StaticMeshRenderable.SetAffectingLights( nativeHandle, nativeArray != null ? (IntPtr)nativeArray : IntPtr.Zero, count );
        }
    }
}
