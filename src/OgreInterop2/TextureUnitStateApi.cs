/*
 * Declares P/Invoke entry points for configuring a native texture unit state: its texture source,
 * mipmaps, addressing, filtering, blending, coordinate set, animation, transform, content type and
 * render-target index. Each call forwards the native pointer and its arguments unchanged to the
 * OgreMain library, so any value checks happen on the native side or not at all. Enum arguments
 * such as FilterOptions and LayerBlendSource cross as their underlying integers and must keep the
 * native numbering. Vector and colour values travel by ref or out as pointers to managed structs,
 * so those structs need a layout identical to the native types.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Engine.MathEx;
using Engine.Renderer;

#pragma warning disable 1591

namespace OgreInterop2
{
	/// <summary>
	/// Static-only container; unsafe allows the raw void* parameters.
	/// </summary>
	internal unsafe struct TextureUnitStateApi
	{
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureName", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getTextureName(void* self);

		/// <summary>
		/// name is sent as UTF-16, Texture.Type is passed by its numeric value, and flag crosses as
		/// a single byte.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureName(void* self, [MarshalAs(UnmanagedType.LPWStr)] string name, Texture.Type textureType, [MarshalAs(UnmanagedType.U1)] bool flag);

		/// <summary>
		/// firstFlag and secondFlag each cross as one byte in this order, so swapping the arguments
		/// changes the native call without any compile error.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setCubicTextureName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setCubicTextureName(void* self, [MarshalAs(UnmanagedType.LPWStr)] string name, [MarshalAs(UnmanagedType.U1)] bool firstFlag, [MarshalAs(UnmanagedType.U1)] bool secondFlag);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getNumMipmaps", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getNumMipmaps(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setNumMipmaps", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setNumMipmaps(void* self, int value);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getIsAlpha", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getIsAlpha(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setIsAlpha", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setIsAlpha(void* self, [MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureAddressingMode", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureAddressingMode(void* self, TextureAddressingMode mode);

		/// <summary>
		/// Returns an untyped pointer even though the setter takes a ColorValue, so callers
		/// reinterpret the address as a ColorValue to read it.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureBorderColour", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getTextureBorderColour(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureBorderColour", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureBorderColour(void* self, ref ColorValue colour);

		/// <summary>
		/// projectionSettings is an untyped native pointer passed through as is; this declaration
		/// does not fix its type.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setProjectiveTexturing", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setProjectiveTexturing(void* self, [MarshalAs(UnmanagedType.U1)] bool enabled, void* projectionSettings);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setColourOperation", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setColourOperation(void* self, LayerBlendOperation operation);

		/// <summary>
		/// arg1 and arg2 are passed by ref, so native code receives the addresses of the caller's
		/// ColorValue structs for the duration of the call.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setColourOperationEx", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setColourOperationEx(void* self, LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, ref ColorValue arg1, ref ColorValue arg2, float manualBlend);

		/// <summary>
		/// Unlike the colour version, the two alpha arguments are plain floats passed by value.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setAlphaOperation", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAlphaOperation(void* self, LayerBlendOperationEx operation, LayerBlendSource source1, LayerBlendSource source2, float arg1, float arg2, float manualBlend);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setColourOpMultipassFallback", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setColourOpMultipassFallback(void* self, SceneBlendFactor sourceFactor, SceneBlendFactor destFactor);

		/// <summary>
		/// Takes three FilterOptions in min, mag, mip order; argument position is the only thing
		/// that tells them apart.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureFiltering", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureFiltering(void* self, FilterOptions minFilter, FilterOptions magFilter, FilterOptions mipFilter);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureCoordSet", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getTextureCoordSet(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureCoordSet", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureCoordSet(void* self, int value);

		/// <summary>
		/// Returns the raw alias string pointer for the caller to convert, while the setter below
		/// uses default string marshaling rather than LPWStr.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureNameAlias", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getTextureNameAlias(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureNameAlias", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureNameAlias(void* self, string alias);

		/// <summary>
		/// speed is passed by reference, so the native side receives a pointer to the caller's Vec2
		/// rather than two floats.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setScrollAnimation", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setScrollAnimation(void* self, ref Vec2 speed);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setRotateAnimation", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setRotateAnimation(void* self, float speed);

		/// <summary>
		/// The runtime passes the address of scroll and the native side writes both components into
		/// it, so the value is only meaningful after the call returns.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureScroll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getTextureScroll(void* self, out Vec2 scroll);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureScroll", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureScroll(void* self, ref Vec2 scroll);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureRotate", CallingConvention = CallingConvention.Cdecl)]
		public static extern float getTextureRotate(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureRotate", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureRotate(void* self, float angle);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getTextureScale", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getTextureScale(void* self, out Vec2 scale);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setTextureScale", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setTextureScale(void* self, ref Vec2 scale);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getContentType", CallingConvention = CallingConvention.Cdecl)]
		public static extern TextureUnitState.ContentTypes getContentType(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setContentType", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setContentType(void* self, TextureUnitState.ContentTypes contentType);

		/// <summary>
		/// U1 on both the getter and the setter keeps this flag as a single byte to match the
		/// native bool.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getFetch4", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getFetch4(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setFetch4", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setFetch4(void* self, [MarshalAs(UnmanagedType.U1)] bool value);

		/// <summary>
		/// Plain int index passed and returned by value; no range check is made on the managed
		/// side.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_getAdditionalMRTIndex", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getAdditionalMRTIndex(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTextureUnitState_setAdditionalMRTIndex", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAdditionalMRTIndex(void* self, int index);
	};
}
