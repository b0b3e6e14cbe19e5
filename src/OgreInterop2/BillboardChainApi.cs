/*
 * Declares P/Invoke entry points that read and write the settings of a native billboard chain
 * through exported C functions of the OgreMain library. Each method takes the native object
 * pointer as its first argument and does no checking of its own, so the caller must pass a live
 * pointer of the right type. Most members come in get/set pairs over one native property. Names
 * are returned as raw IntPtr values for the caller to convert, while names passed in are marshaled
 * by the runtime.
 */
using System;
using System.Drawing.Drawing2D;
using System.Security.Cryptography;
using System.Runtime.InteropServices;
using Engine.Utils;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;

#pragma warning disable 1591

namespace OgreInterop2
{
	/// <summary>
	/// Holds no instance data and only groups the static extern declarations; unsafe is required
	/// for the void* and Range* signatures.
	/// </summary>
	internal unsafe struct BillboardChainApi
	{
		/// <summary>
		/// The cast happens in native code, so the returned address may differ from self and is the
		/// one to pass where a movable object is expected.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_castToMovableObject", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* castToMovableObject(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getMaxChainElements", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getMaxChainElements(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setMaxChainElements", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setMaxChainElements(void* self, int value);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getNumberOfChains", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getNumberOfChains(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setNumberOfChains", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setNumberOfChains(void* self, int value);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getTextureCoordDirection", CallingConvention = CallingConvention.Cdecl)]
		public static extern BillboardChain.TexCoordDirection getTextureCoordDirection(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setTextureCoordDirection", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureCoordDirection(void* self, BillboardChain.TexCoordDirection direction);

		/// <summary>
		/// U1 marshals the result as a single byte; without it the runtime would read a four-byte
		/// Win32 BOOL.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getUseTextureCoords", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getUseTextureCoords(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setUseTextureCoords", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setUseTextureCoords(void* self, [MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Returns a pointer into native memory rather than a copy, so the managed Range layout
		/// must match the native one; the setter passes its Range by ref as a pointer valid only
		/// for the call.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getOtherTextureCoordRange", CallingConvention = CallingConvention.Cdecl)]
		public static extern Range* getOtherTextureCoordRange(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setOtherTextureCoordRange", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setOtherTextureCoordRange(void* self, ref Range range);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getUseVertexColours", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getUseVertexColours(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setUseVertexColours", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setUseVertexColours(void* self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getDynamic", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getDynamic(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setDynamic", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setDynamic(void* self, [MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Returns the raw native string pointer, while the setter below sends names as UTF-16
		/// through LPWStr.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_getMaterialName", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getMaterialName(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreBillboardChain_setMaterialName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setMaterialName(void* self, [MarshalAs(UnmanagedType.LPWStr)] string name);
	};
}
