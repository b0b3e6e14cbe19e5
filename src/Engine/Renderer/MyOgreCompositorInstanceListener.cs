/*
 * Declares the native constructor and destructor for a compositor instance listener, plus the
 * three callback signatures it invokes. The handle given to New comes back as the first argument
 * of every callback, so managed code can find the object that owns it. Delegates passed to New
 * must stay referenced while the native listener exists, because the native side keeps only
 * function pointers.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal unsafe struct MyOgreCompositorInstanceListener
	{
		[DllImport( "OgreMain", EntryPoint = "MyOgreCompositorInstanceListener_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* New( IntPtr handle, notifyMaterialSetupDelegate notifyMaterialSetup, notifyMaterialRenderDelegate notifyMaterialRender, notifyOnBeforeCreateTextureDelegate notifyOnBeforeCreateTexture );

		[DllImport( "OgreMain", EntryPoint = "MyOgreCompositorInstanceListener_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Delete( void* _this );

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void notifyMaterialSetupDelegate( IntPtr handle, uint pass_id, void* materialPtr );

		/// <summary>
		/// skipPass is passed by reference, so the callback can set it to have the pass skipped.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void notifyMaterialRenderDelegate( IntPtr handle, uint pass_id, void* materialPtr, [MarshalAs( UnmanagedType.U1 )] ref bool skipPass );

		/// <summary>
		/// width and height are passed by reference and can be changed before the texture is
		/// created; the definition name arrives as a UTF-16 string.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void notifyOnBeforeCreateTextureDelegate( IntPtr handle, [MarshalAs( UnmanagedType.LPWStr )] string definitionName, ref int width, ref int height );
	}
}
