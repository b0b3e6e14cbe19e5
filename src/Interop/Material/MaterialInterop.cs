/*
 * Exposes native calls on a material handle. They cover its lifetime (delete, load, touch, clone),
 * its techniques (create, remove one or all, count, get by index, pick the best) and flags for
 * transparency, shadow receiving and manual loading. Text coming back arrives as IntPtr and is
 * marshalled by the caller, while text going in is a plain string converted by the runtime's
 * default marshalling. Booleans cross as one byte in both directions to match a native one-byte
 * bool.
 */
using System;
using System.Runtime.InteropServices;

namespace Interop.Material
{
	internal struct MaterialInterop
	{
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_Delete( void* material );

		/// <summary>
		/// Returns a pointer to native text; the caller converts it into a managed string.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMaterialPtr_getName( void* material );

		/// <summary>
		/// Like getName, the result is a raw pointer to text that the caller marshals.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr OgreMaterialPtr_getOrigin( void* material );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_createTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMaterialPtr_createTechnique( void* material );

		/// <summary>
		/// The index counts from 0 and should be below the value from getNumTechniques.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_removeTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_removeTechnique( void* material, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_load", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_load( void* material );

		/// <summary>
		/// Returns a raw technique pointer chosen on the native side, not an index.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getBestTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMaterialPtr_getBestTechnique( void* material );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_touch", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_touch( void* material );

		/// <summary>
		/// U1 reads the result as a single byte; without it the runtime's default four-byte BOOL
		/// would read bytes the native side never set.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_isTransparent", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMaterialPtr_isTransparent( void* material );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getReceiveShadows", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMaterialPtr_getReceiveShadows( void* material );

		/// <summary>
		/// The flag is sent as one byte, 0 or 1, to match the native one-byte bool.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_setReceiveShadows", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_setReceiveShadows( void* material, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// Both arguments are raw material handles from this same wrapper.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_setShadowTextureCasterMaterial", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_setShadowTextureCasterMaterial( void* material, void* casterMaterial );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getNumTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int OgreMaterialPtr_getNumTechniques( void* material );

		/// <summary>
		/// Valid indices run from 0 to getNumTechniques minus one, so a material with 3 techniques
		/// accepts 0, 1 and 2.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_getTechnique", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMaterialPtr_getTechnique( void* material, int index );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_isManuallyLoaded", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool OgreMaterialPtr_isManuallyLoaded( void* material );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_removeAllTechniques", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreMaterialPtr_removeAllTechniques( void* material );

		/// <summary>
		/// newName is converted with default string marshalling, and the copy comes back as a
		/// separate raw pointer.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreMaterialPtr_clone", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreMaterialPtr_clone( void* material, string newName );
	}
}
