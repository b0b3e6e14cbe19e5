/*
 * Declares native entry points for a static mesh renderable: creating it from a position, rotation
 * and transform, deleting it, and setting its geometry, material, shadows, lighting, lightmap,
 * bounds, queue group, visibility, edge list and affecting lights, then queuing it for drawing.
 * New returns a raw native pointer, and every other call takes such a pointer as thisObject.
 * Structs go by reference, flags as single bytes and arrays as a pointer with a count.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct StaticMeshRenderable
	{
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_New", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* New( void* owner, ref Vec3 position,
			ref QuaternionData rotation, ref Matrix4Data transform );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_Delete", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void Delete( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetVertexIndexData", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetVertexIndexData( void* thisObject,
			void* vertexData, void* indexData );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_addToCurrentRenderQueue", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void addToCurrentRenderQueue( void* thisObject,
			[MarshalAs( UnmanagedType.U1 )] bool cameraUnderWater,
			ref _IrradianceVolumeCellLightsInfo irradianceInformation );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetMaterial", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetMaterial( void* thisObject, void* newMaterial );
		/// <summary>
		/// Takes no material argument; the native side decides which material the renderable
		/// returns to.
		/// </summary>
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_ResetMaterial", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void ResetMaterial( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetForceTechnique", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetForceTechnique( void* thisObject,
			void* newTechnique );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetCustomParameter", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetCustomParameter( void* thisObject, int index,
			ref Vec4 value );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_GetRenderOperationType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe RenderOperationType GetRenderOperationType( void* thisObject );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetRenderOperationType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetRenderOperationType( void* thisObject,
			RenderOperationType operationType );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetCastShadows", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetCastShadows( void* thisObject,
			[MarshalAs( UnmanagedType.U1 )] bool value );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetUseStaticLighting", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetUseStaticLighting( void* thisObject,
			[MarshalAs( UnmanagedType.U1 )] bool value );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetLightmap", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetLightmap( void* thisObject,
			void* lightmapTextureName, ref Vec4 lightmapScaleOffset );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetBoundsAndCenter", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetBoundsAndCenter( void* thisObject,
			ref Vec3 newMinimum, ref Vec3 newMaximum, ref Vec3 newCenter );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_RemoveLightFromIrrandianceVolumeLists", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void RemoveLightFromIrrandianceVolumeLists(
			void* thisObject, void* light );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetRenderQueueGroup", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetRenderQueueGroup( void* thisObject, RenderQueueGroups group );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetVisible", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetVisible( void* thisObject,
			[MarshalAs( UnmanagedType.U1 )] bool visible );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetEdgeList", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetEdgeList( void* thisObject,
			IntPtr edgeList );
		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_PreCalculateEdgeList", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void PreCalculateEdgeList( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "StaticMeshObjectRenderable_SetAffectingLights", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetAffectingLights( void* thisObject,
			IntPtr lights, int count );
	}
}
