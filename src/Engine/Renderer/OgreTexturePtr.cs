/*
 * Declares the managed entry points into the native OgreMain library for working with a texture
 * through an opaque pointer. Each method is a static extern with the Cdecl calling convention.
 * Each one takes the native texture handle as its first argument, so callers must hold a handle
 * obtained elsewhere and pass it on every call. The struct keeps no state of its own. Results come
 * back as raw pointers, integers or enums for the caller to interpret.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Has no fields and is never instantiated; it only groups the imported functions under one
	/// name.
	/// </summary>
	struct OgreTexturePtr
	{
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_Delete",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void Delete(
			void* _this );

		/// <summary>
		/// face and mipmap go across as 32-bit integers, and the buffer comes back as an untyped
		/// native pointer that the caller casts or passes on.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getBuffer",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getBuffer(
			void* _this,
			Int32 face,
			Int32 mipmap );

		/// <summary>
		/// The name comes back as an IntPtr rather than a string, so the marshaler does no
		/// conversion here; the caller reads the characters from the pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getName",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern IntPtr getName(
			void* _this );

		/// <summary>
		/// Both dimensions are written through out parameters in one native call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getWidthAndHeight",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void getWidthAndHeight(
			void* _this,
			out Int32 width, out Int32 height );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSrcWidthAndHeight",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void getSrcWidthAndHeight(
			void* _this,
			out Int32 width, out Int32 height );

		/// <summary>
		/// The marshaler returns the enum as its underlying integer, so the native values must line
		/// up with the numbering of the managed PixelFormat.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getFormat",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern PixelFormat getFormat(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSrcFormat",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern PixelFormat getSrcFormat(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_touch",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void touch(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getNumMipmaps",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getNumMipmaps(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSize",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getSize(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_reload",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void reload(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getUsage",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getUsage(
			void* _this );

		/// <summary>
		/// As with getFormat, the result is the raw integer of Texture.Type, so both sides must use
		/// the same numbering.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getTextureType",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Texture.Type getTextureType(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getDepth",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getDepth(
			void* _this );
	}
}
