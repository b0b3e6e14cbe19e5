/*
 * Declares cdecl entry points in the native OgreMain library for a GUI render item. New creates
 * the native object and returns an opaque pointer that every other call takes as _this. Delete
 * releases that object, so it must come last and the pointer must not be used afterwards.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct GuiRendererItemRenderable
	{
		/// <summary>
		/// The renderer data crosses as a raw pointer with an explicit byte count rather than as a
		/// typed struct.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( void* root, void* guiRendererData, int guiRendererDataSize, void* vertexData, void* materialPtr );
		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* obj );

		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_SetDistanceSquaredOffset", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetDistanceSquaredOffset( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_SetLightListNeedUpdate", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetLightListNeedUpdate( void* _this );

		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_SetRenderOperationType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void SetRenderOperationType( void* _this, RenderOperationType renderOperationType );

		/// <summary>
		/// firstItem is marshaled as a single byte (U1), matching a one-byte native bool rather
		/// than the four-byte default.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_RenderSystem_Render", CallingConvention = CallingConvention.Cdecl )]
		public static extern void RenderSystem_Render( void* _this, void* viewport, [MarshalAs( UnmanagedType.U1 )] bool firstItem );

		[DllImport( "OgreMain", EntryPoint = "GuiRendererItemRenderable_addToCurrentRenderQueue", CallingConvention = CallingConvention.Cdecl )]
		public static extern void addToCurrentRenderQueue( void* _this, InternalRenderQueueGroupID groupId );

		/// <summary>
		/// Sequential layout fixes the field order the native side reads; adding, removing or
		/// reordering fields changes that layout.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct GuiRendererData
		{
			public OgreSceneNode* sceneNodefor3dInGameGui;
		}
	}
}
