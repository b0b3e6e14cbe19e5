/*
 * Wraps native render target operations: attaching and detaching viewports for cameras, toggling
 * the active and auto-update flags, registering listeners, reading the size, and saving or copying
 * the rendered image. Each call takes the target pointer as _this. Render texture and render
 * window pointers reach these calls through their castToRenderTarget methods.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderTarget
	{
		/// <summary>
		/// Returns the new viewport's pointer, which removeViewport takes back. zOrder is passed as
		/// a plain int.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_addViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* addViewport(
			void* _this,
			void* camera,
			int zOrder);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_removeViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void removeViewport(
			void* _this,
			void* viewport);

		/// <summary>
		/// Active and auto-updated are separate flags, each read and written as a one-byte bool
		/// through its own get and set pair.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_isActive", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool isActive(
			void* _this);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_setActive", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setActive(
			void* _this,
			[MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_isAutoUpdated", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool isAutoUpdated(
			void* _this);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_setAutoUpdated", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setAutoUpdated(
			void* _this,
			[MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_addListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void addListener(
			void* _this,
			void* listener);

		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_removeListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void removeListener(
			void* _this,
			void* listener);

		/// <summary>
		/// Returns both dimensions in one call through two out ints, instead of using two separate
		/// getters.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_getWidthAndHeight", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void getWidthAndHeight(
			void* _this,
			out int width,
			out int height);

		/// <summary>
		/// The file name is marshalled as UTF-16 because of LPWStr. Strings without that attribute
		/// elsewhere in these bindings go as ANSI.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_writeContentsToFile", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void writeContentsToFile(
			void* _this,
			[MarshalAs(UnmanagedType.LPWStr)] string fileName);

		/// <summary>
		/// No length accompanies the buffer pointer, so the call cannot check the buffer's size.
		/// The caller must allocate enough memory for the pixels written in the requested format.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_writeContentsToMemory", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void writeContentsToMemory(
			void* _this,
			IntPtr buffer,
			PixelFormat format);
	}
}
