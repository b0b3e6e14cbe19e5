/*
 * Declares cdecl OgreMain entry points for a native texture pointer, covering release, buffer
 * access, name, size, format, mipmaps, loading and type. Each function takes the texture as an
 * untyped pointer in its first argument, and nothing is cached on this side, so every query
 * reaches the native object. Values returned together use out parameters, names come back as a raw
 * IntPtr for the caller to convert, and bool results travel as single bytes. Enums such as pixel
 * format and texture type cross as their integer values.
 */
using System;
using Engine;
using Engine.MathEx;

namespace OgreInterop
{
	unsafe struct TexturePtrNative
	{
		/// <summary>
		/// Releases the texture pointer; no other call here may use it afterwards.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* texture );
		/// <summary>
		/// face and mipmap select one buffer and are passed as plain ints without range checks; for
		/// example, face 0 with mipmap 0 asks for the first of each.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getBuffer", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* getBuffer( void* texture, int face, int mipmap );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* texture );
		/// <summary>
		/// Both dimensions come back through out parameters in one native call, so width and height
		/// are read together.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getWidthAndHeight", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void getWidthAndHeight( void* texture, out int width, out int height );
		/// <summary>
		/// Has the same out-parameter shape as getWidthAndHeight but a separate native entry point,
		/// so the two pairs are read independently.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSrcWidthAndHeight", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void getSrcWidthAndHeight( void* texture, out int width, out int height );
		/// <summary>
		/// PixelFormat is read as an integer, so the managed enum must keep the native numbering;
		/// getSrcFormat works the same way.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getFormat", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static Engine.Renderer.PixelFormat getFormat( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSrcFormat", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static Engine.Renderer.PixelFormat getSrcFormat( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_touch", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void touch( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getNumMipmaps", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getNumMipmaps( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getSize", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getSize( void* texture );
		/// <summary>
		/// Returns a one-byte bool and also writes a separate pointer into loadingState through
		/// out, so one call yields two results.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_reload", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool reload( void* texture, out IntPtr loadingState );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_unload", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void unload( void* texture );
		/// <summary>
		/// isReloadable and isLoaded use U1 return marshaling so that the one-byte native bool is
		/// read correctly.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_isReloadable", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool isReloadable( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_isLoaded", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool isLoaded( void* texture );
		/// <summary>
		/// Usage is returned as a plain int, not an enum, so the caller must interpret its value.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getUsage", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getUsage( void* texture );
		/// <summary>
		/// Texture.Type crosses as its integer value, while getDepth below it returns a plain int.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getTextureType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static Engine.Renderer.Texture.Type getTextureType( void* texture );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreTexturePtr_getDepth", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getDepth( void* texture );
	}
}
