/*
 * Declares native entry points for a GUI renderable item: creating and deleting it, setting how it
 * is drawn and sorted, and submitting it for rendering. New returns an untyped native pointer, and
 * the other calls take such a pointer as thisObject. The nested data struct describes a block laid
 * out to match a native structure.
 */
using System.Runtime.InteropServices;
using Engine.Renderer;
using OgreInterop;

namespace OgreInterop2
{
	internal struct GuiItemRenderable
	{
		/// <summary>
		/// Sequential layout keeps the field order and offsets as declared, so the struct can be
		/// read on the native side as the matching structure.
		/// </summary>
		[StructLayout( LayoutKind.Sequential )]
		public struct GuiRendererData
		{
			/// <summary>
			/// Raw native pointer with no managed tracking, so the scene node it points to must
			/// outlive any use of this struct.
			/// </summary>
			public unsafe NativeSceneNode* sceneNodefor3dInGameGui;
		}

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_New", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* New( void* viewport, void* sceneManager,
			int dynamicIndexBuffer, void* format, void* userData );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_Delete", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void Delete( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_SetDistanceSquaredOffset", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetDistanceSquaredOffset( void* thisObject, float distanceOffset );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_SetLightListNeedUpdate", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetLightListNeedUpdate( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_SetRenderOperationType", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void SetRenderOperationType( void* thisObject,
			RenderOperationType type );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_RenderSystem_Render", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void RenderSystem_Render( void* thisObject,
			void* device, [MarshalAs( UnmanagedType.U1 )] bool renderedGuiGeometry );

		[DllImport( NativeLibrary.library, EntryPoint = "GuiRendererItemRenderable_addToCurrentRenderQueue", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void addToCurrentRenderQueue( void* thisObject,
			InternalRenderQueueGroupID renderableGroup );
	}
}
