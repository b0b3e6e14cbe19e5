/*
 * Exposes render-system operations of the native OgreMain library as static Cdecl P/Invoke
 * declarations on a struct with no instance state. Every call except
 * forceSetInitParametersForShaderCacheCompiler takes the native root pointer as its first
 * argument. The calls come in groups: create and destroy for occlusion queries, add and remove for
 * listeners, and get and set pairs for shader limits, FPU preservation and hardware instancing.
 * Device-loss checks are paired with restoreDeviceAfterLost. Text results come back as raw IntPtr
 * values that callers must marshal themselves.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderSystem
	{
		/// <summary>
		/// Needs no root pointer argument. The vendor enum and the 24-bit depth texture flag are
		/// passed by value, the flag as one byte.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_forceSetInitParametersForShaderCacheCompiler", CallingConvention = CallingConvention.Cdecl)]
		public static extern void forceSetInitParametersForShaderCacheCompiler(
			GPUVendors vendor, [MarshalAs(UnmanagedType.U1)] bool depthTexture24 );

		/// <summary>
		/// Returns an opaque query pointer, which destroyHardwareOcclusionQuery takes back together
		/// with the same root.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_createHardwareOcclusionQuery", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* createHardwareOcclusionQuery(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_destroyHardwareOcclusionQuery", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void destroyHardwareOcclusionQuery(
			void* root,
			void* query);

		/// <summary>
		/// removeListener takes the same root and listener pointers to undo this registration.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_addListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void addListener(
			void* root,
			void* listener);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_removeListener", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void removeListener(
			void* root,
			void* listener);

		/// <summary>
		/// Returns a pointer to native text rather than a string, so the caller converts it with a
		/// Marshal.PtrToString method. The declaration says nothing about who frees that memory.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getName", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe IntPtr getName(
			void* root);

		/// <summary>
		/// The colour is passed by reference, so only its address crosses the boundary. The render
		/// system's 32-bit form of it is written to destination.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_convertColourValue", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void convertColourValue(
			void* root,
			ref ColorValue color,
			out uint destination);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getCapabilities", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* getCapabilities(
			void* root);

		/// <summary>
		/// The shader version enums are returned and passed as their underlying integers, so their
		/// values must match the native enumeration exactly.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getMaxPixelShaders", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe RendererWorld.MaxPixelShadersVersions getMaxPixelShaders(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setMaxPixelShaders", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setMaxPixelShaders(
			void* root,
			RendererWorld.MaxPixelShadersVersions value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getMaxVertexShaders", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe RendererWorld.MaxVertexShadersVersions getMaxVertexShaders(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setMaxVertexShaders", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setMaxVertexShaders(
			void* root,
			RendererWorld.MaxVertexShadersVersions value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getDirect3DFPUPreserve", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getDirect3DFPUPreserve(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setDirect3DFPUPreserve", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setDirect3DFPUPreserve(
			void* root,
			[MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Returns the current viewport as an opaque pointer. The managed name has a leading
		/// underscore, while the entry point is named getViewport.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getViewport", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* _getViewport(
			void* root);

		/// <summary>
		/// buffers is passed as a plain int and color by reference, followed by the depth value and
		/// the stencil value as a 16-bit unsigned integer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_clearFrameBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void clearFrameBuffer(
			void* root,
			int buffers,
			ref ColorValue color,
			float depth,
			ushort stencil);

		/// <summary>
		/// isDeviceLost and isDeviceLostByTestCooperativeLevel are two separate queries of device
		/// loss. restoreDeviceAfterLost, declared below, also returns its outcome as a one-byte
		/// bool.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_isDeviceLost", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool isDeviceLost(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_isDeviceLostByTestCooperativeLevel", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool isDeviceLostByTestCooperativeLevel(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_restoreDeviceAfterLost", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool restoreDeviceAfterLost(
			void* root);

		/// <summary>
		/// The scissor rectangle is four ints in left, top, right, bottom order after the enable
		/// flag. P/Invoke binds arguments by position, so this order must match the native export.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setScissorTest", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setScissorTest(
			void* root,
			[MarshalAs(UnmanagedType.U1)] bool enabled,
			int left,
			int top,
			int right,
			int bottom);

		/// <summary>
		/// The returned text can be marshalled to a string and passed back to getGPUCodeName as
		/// gpuDescription.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getGPUDescription", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe IntPtr getGPUDescription(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_unbindGpuPrograms", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void unbindGpuPrograms(
			void* root);

		/// <summary>
		/// Instancing is configured through three get and set pairs: the enable flag, the maximum
		/// object count per batch and the maximum vertex count per object. The last two are plain
		/// 32-bit ints with no range check on the managed side.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getAllowHardwareInstancing", CallingConvention = CallingConvention.Cdecl)]
		[return:MarshalAs(UnmanagedType.U1)]
		public static extern unsafe bool getAllowHardwareInstancing(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setAllowHardwareInstancing", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setAllowHardwareInstancing(
			void* root,
			[MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getHardwareInstancingMaxObjectCountInBatch", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int getHardwareInstancingMaxObjectCountInBatch(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setHardwareInstancingMaxObjectCountInBatch", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setHardwareInstancingMaxObjectCountInBatch(
			void* root,
			int value);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getHardwareInstancingMaxObjectVertexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe int getHardwareInstancingMaxObjectVertexCount(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_setHardwareInstancingMaxObjectVertexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setHardwareInstancingMaxObjectVertexCount(
			void* root,
			int value);

		/// <summary>
		/// gpuDescription has no MarshalAs attribute, so under the default DllImport character set
		/// it is sent as an ANSI string.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderSystem_getGPUCodeName", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe GPUCodeNames getGPUCodeName(
			void* root,
			string gpuDescription);
	}
}
