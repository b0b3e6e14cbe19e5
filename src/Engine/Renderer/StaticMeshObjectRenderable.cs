/*
 * Binds the native functions that create, configure and destroy a static mesh renderable object.
 * New returns a native pointer, every member except New and Delete takes it as _this, and Delete
 * releases it, so the pointer must not be used after Delete. Geometry, material, lighting, bounds,
 * edge lists and visibility are pushed into the native object through these setters. Declaring the
 * struct unsafe lets every member use pointer types without marking each one separately.
 */
using System;
using System.Runtime.InteropServices;
using OgreQuaternion = OgreInterop2.QuaternionData;

namespace Engine.Renderer
{
	internal unsafe struct StaticMeshObjectRenderable
	{
		/// <summary>
		/// Position, rotation and transform are all passed by ref, so the native side receives
		/// pointers to the caller's structs rather than copies.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_New", CallingConvention = Wrapper.convention )]
		public static extern void* New( void* root, ref MathEx.Vec3 position, ref OgreQuaternion rotation, ref OgreMatrix4 transform );
		/// <summary>
		/// Delete pairs with New: pass it the pointer that New returned.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_Delete", CallingConvention = Wrapper.convention )]
		public static extern void Delete( void* obj );

		/// <summary>
		/// Both buffers are passed as opaque native pointers, and the managed side does not inspect
		/// them.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetVertexIndexData", CallingConvention = Wrapper.convention )]
		public static extern void SetVertexIndexData( void* _this, void* vertexData, void* indexData );

		/// <summary>
		/// The cell lights info is passed by reference even when irradianceVolume is false, so
		/// callers must always supply a struct.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_addToCurrentRenderQueue", CallingConvention = Wrapper.convention )]
		public static extern void addToCurrentRenderQueue( void* _this, [MarshalAs( UnmanagedType.I1 )] bool irradianceVolume, ref _IrradianceVolumeCellLightsInfo irradianceVolumeCellLightsInfo );

		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetMaterial", CallingConvention = Wrapper.convention )]
		public static extern void SetMaterial( void* _this, void* materialPtr );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_ResetMaterial", CallingConvention = Wrapper.convention )]
		public static extern void ResetMaterial( void* _this );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetForceTechnique", CallingConvention = Wrapper.convention )]
		public static extern void SetForceTechnique( void* _this, void* technique );
		/// <summary>
		/// Index is passed straight through with no range check on this side, and the Vec4 value
		/// goes by reference.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetCustomParameter", CallingConvention = Wrapper.convention )]
		public static extern void SetCustomParameter( void* _this, int index, ref MathEx.Vec4 value );

		/// <summary>
		/// RenderOperationType crosses the boundary as its underlying integer value, so its
		/// numbering must match the native enum.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_GetRenderOperationType", CallingConvention = Wrapper.convention )]
		public static extern RenderOperationType GetRenderOperationType( void* _this );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetRenderOperationType", CallingConvention = Wrapper.convention )]
		public static extern void SetRenderOperationType( void* _this, RenderOperationType value );

		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetCastShadows", CallingConvention = Wrapper.convention )]
		public static extern void SetCastShadows( void* _this, [MarshalAs( UnmanagedType.I1 )] bool value );

		//lightmaps
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetUseStaticLighting", CallingConvention = Wrapper.convention )]
		public static extern void SetUseStaticLighting( void* _this, [MarshalAs( UnmanagedType.I1 )] bool value );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetLightmap", CallingConvention = Wrapper.convention )]
		public static extern void SetLightmap( void* _this, void* lightmap, ref MathEx.Vec4 lightmapUVTransform );

		/// <summary>
		/// All three vectors go by reference. Nothing here checks that boundsMin lies below
		/// boundsMax or that center lies between them.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetBoundsAndCenter", CallingConvention = Wrapper.convention )]
		public static extern void SetBoundsAndCenter( void* _this, ref MathEx.Vec3 boundsMin, ref MathEx.Vec3 boundsMax, ref MathEx.Vec3 center );

		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_RemoveLightFromIrrandianceVolumeLists", CallingConvention = Wrapper.convention )]
		public static extern void RemoveLightFromIrrandianceVolumeLists( void* _this, void* light );
		/// <summary>
		/// The enum is passed by value as its underlying integer, so its values must line up with
		/// the native side.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetRenderQueueGroup", CallingConvention = Wrapper.convention )]
		public static extern void SetRenderQueueGroup( void* _this, RenderQueueGroups renderQueueGroup );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetVisible", CallingConvention = Wrapper.convention )]
		public static extern void SetVisible( void* _this, [MarshalAs( UnmanagedType.I1 )] bool value );

		/// <summary>
		/// This takes an untyped address, and the managed side neither reads nor validates it.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetEdgeList", CallingConvention = Wrapper.convention )]
		public static extern void SetEdgeList( void* _this, IntPtr edgeList );
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_PreCalculateEdgeList", CallingConvention = Wrapper.convention )]
		public static extern void PreCalculateEdgeList( void* _this );

		/// <summary>
		/// list is a raw address holding count entries. That memory must stay valid and unmoved
		/// until the call returns, and count must not exceed what it holds.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "StaticMeshObjectRenderable_SetAffectingLights", CallingConvention = Wrapper.convention )]
		public static extern void SetAffectingLights( void* _this, IntPtr list, int count );
	}
}
