/*
 * Controls a native render target through OgreMain. It adds and removes viewports for cameras,
 * switches the active and auto-update flags, attaches listeners, reads the target's size, and
 * copies its contents to a file or to a buffer supplied by the caller. Booleans cross as single
 * bytes in both directions to match a C++ bool, and the file name crosses as a UTF-16 string.
 */
using System;
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct RenderTargetInterop {
		/// <summary>
		/// zOrder is a plain int, and the viewport pointer returned here is the one removeViewport
		/// takes later.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_addViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* addViewport(void* target, void* camera, int zOrder);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_removeViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeViewport(void* target, void* viewport);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_isActive", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool isActive(void* target);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_setActive", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setActive(void* target, [MarshalAs(UnmanagedType.U1)] bool state);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_isAutoUpdated", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool isAutoUpdated(void* target);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_setAutoUpdated", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAutoUpdated(void* target, [MarshalAs(UnmanagedType.U1)] bool autoUpdate);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_addListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addListener(void* target, void* listener);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_removeListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeListener(void* target, void* listener);


		/// <summary>
		/// Both dimensions come back through out parameters in a single call.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_getWidthAndHeight", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getWidthAndHeight(void* target, out int width, out int height);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_writeContentsToFile", CallingConvention = CallingConvention.Cdecl)]
		public static extern void writeContentsToFile(void* target, [MarshalAs(UnmanagedType.LPWStr)] string fileName);


		/// <summary>
		/// No buffer length is passed, so the caller must allocate enough for the whole target in
		/// the chosen format; for example, 800 by 600 at 4 bytes per pixel needs 1,920,000 bytes.
		/// The address must also stay fixed for the call, either by pinning or by using unmanaged
		/// memory.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_writeContentsToMemory", CallingConvention = CallingConvention.Cdecl)]
		public static extern void writeContentsToMemory(void* target, IntPtr buffer, Engine.Renderer.PixelFormat format);


		/// <summary>
		/// Read counterpart of setAllowAdditionalMRTs, with the value returned as a one-byte bool.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_getAllowAdditionalMRTs", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getAllowAdditionalMRTs(void* target);


		[DllImport("OgreMain", EntryPoint = "OgreRenderTarget_setAllowAdditionalMRTs", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAllowAdditionalMRTs(void* target, [MarshalAs(UnmanagedType.U1)] bool allow);
	}
}
