/*
 * Drives the native texture manager: loading and creating textures, looking them up, unloading and
 * removing them, checking format support and gathering statistics. Textures come back as untyped
 * native pointers, and unload and remove take such a pointer rather than a name. Listing all
 * textures takes two steps: read the count, allocate a buffer, then let native code fill it.
 * Texture.Type and PixelFormat cross as plain integers, so their values must match the native
 * enums.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct NativeTextureManager
	{
		/// <summary>
		/// Unlike the native signature, no group is passed and every optional argument must be
		/// given; for example, passing gamma 1.0f matches the native default.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_load", CallingConvention = CallingConvention.Cdecl )]//virtual TexturePtr load( const String& name, const String& group, TextureType texType = TEX_TYPE_2D, int numMipmaps = MIP_DEFAULT, Real gamma = 1.0f );
		public static extern unsafe void* load( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name, Texture.Type texType, int numMipmaps, float gamma );

		/// <summary>
		/// The native loader and fsaaHint arguments are not exposed; usage is passed as integer
		/// flags and the gamma flag as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_createManual", CallingConvention = CallingConvention.Cdecl )]//TexturePtr createManual( const String &name, const String& group, TextureType texType, uint width, uint height, uint depth, int numMipmaps, PixelFormat format, int usage = TU_DEFAULT, ManualResourceLoader* loader = 0, bool hwGammaCorrection = false, uint fsaa = 0, const String& fsaaHint = StringUtil::BLANK );
		public static extern unsafe void* createManual( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name, Texture.Type texType, int width, int height, int depth, int numMipmaps, PixelFormat format, int usage, [MarshalAs( UnmanagedType.I1 )] bool hwGammaCorrection, int fsaa );

		/// <summary>
		/// No group is passed, so the lookup goes by name alone.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getByName", CallingConvention = CallingConvention.Cdecl )]//virtual TexturePtr getByName( const String& name, const String& group );
		public static extern unsafe void* getByName( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_exists", CallingConvention = CallingConvention.Cdecl )]//virtual bool exists( const String& name, const String& group );
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool exists( void* thisObject, [MarshalAs( UnmanagedType.LPWStr )]string name );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_unload", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void unload( void* thisObject, void* res );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_remove", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void remove( void* thisObject, void* res );

		/// <summary>
		/// Passing reloadableOnly as true matches the native default, and the flag crosses as a
		/// one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_unloadAll", CallingConvention = CallingConvention.Cdecl )]//virtual void unloadAll( bool reloadableOnly = true );
		public static extern unsafe void unloadAll( void* thisObject, [MarshalAs( UnmanagedType.I1 )] bool reloadableOnly );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_isFormatSupported", CallingConvention = CallingConvention.Cdecl )]//virtual bool isFormatSupported( TextureType ttype, PixelFormat format, int usage ) const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isFormatSupported( void* thisObject, Texture.Type ttype, PixelFormat format, int usage );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_isEquivalentFormatSupported", CallingConvention = CallingConvention.Cdecl )]//virtual bool isEquivalentFormatSupported( TextureType ttype, PixelFormat format, int usage ) const;
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool isEquivalentFormatSupported( void* thisObject, Texture.Type ttype, PixelFormat format, int usage );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_setDefaultNumMipmaps", CallingConvention = CallingConvention.Cdecl )]//void setDefaultNumMipmaps( int num );
		public static extern unsafe void setDefaultNumMipmaps( void* thisObject, int num );

		/// <summary>
		/// Twelve counters come back through out parameters in one call, so all twelve must be
		/// passed even when only some are needed.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getStatistics", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getStatistics( void* thisObject, out uint heap1DTexturesCount, out uint heap2DTexturesCount, out uint heap3DTexturesCount, out uint heapCubeTexturesCount, out uint heap1DTexturesMem, out uint heap2DTexturesMem, out uint heap3DTexturesMem, out uint heapCubeTexturesMem, out uint VRamMain, out uint VRamMip, out uint fragCount, out uint textureMemWaste );

		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getAllTexturesCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getAllTexturesCount( void* thisObject );

		/// <summary>
		/// outList must hold at least outListCount entries; size it from a getAllTexturesCount call
		/// made just before this one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreTextureManager_getAllTextures", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getAllTextures( void* thisObject, void* outList, int outListCount );
	}
}
