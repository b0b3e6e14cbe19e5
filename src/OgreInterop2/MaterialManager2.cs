/*
 * Declares native entry points for the material manager: finding, testing, creating, unloading and
 * removing materials by name, default texture filtering and anisotropy, parsing a material script
 * from a byte buffer, counting materials and listing material names through a callback. Names
 * cross as UTF-16 strings, and the listing reports each name by calling back into managed code.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct MaterialManager2
	{
		/// <summary>
		/// Cdecl matches the convention the native side uses to invoke the callback; each call gets
		/// one material name, marshaled from a UTF-16 pointer into a managed string.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getMaterialsNotEmptyNameAndNotManuallyLoadedDelegate(
			[MarshalAs( UnmanagedType.LPWStr )] string materialName );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_getByName", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* getByName( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_exists", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool exists( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_create", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void* create( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_unload", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void unload( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_remove", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void remove( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_setDefaultTextureFiltering", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setDefaultTextureFiltering(
			void* thisObject, TextureFilterOptions fo );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_getDefaultAnisotropy", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getDefaultAnisotropy( void* thisObject );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_setDefaultAnisotropy", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void setDefaultAnisotropy( void* thisObject, int maxAniso );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_parseScript", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool parseScript( void* thisObject,
			[MarshalAs( UnmanagedType.LPWStr )] string resourceName, byte* stream, int length,
			out IntPtr context );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_getMaterialsNotEmptyNameAndNotManuallyLoaded", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe void getMaterialsNotEmptyNameAndNotManuallyLoaded(
			void* thisObject, getMaterialsNotEmptyNameAndNotManuallyLoadedDelegate func );

		[DllImport( NativeLibrary.library, EntryPoint = "OgreMaterialManager_getMaterialCount", CallingConvention = NativeLibrary.convention )]
		public static extern unsafe int getMaterialCount( void* thisObject );
	}
}
