/*
 * Declares the native functions that managed code uses to work with a material through a
 * pointer-based wrapper in OgreMain.dll. Every call takes that wrapper's address as its first
 * argument and uses the C calling convention, and no state is kept on the managed side. Techniques
 * come back as raw native pointers for other interop code to use, and names come back as unmanaged
 * string pointers that the caller must convert.
 */
using System;
using System.Runtime.InteropServices;

namespace OgreMaterialInterop
{
	/// <summary>
	/// Holds only static extern declarations. No EntryPoint is given, so each method name is the
	/// exact symbol looked up in the DLL, and renaming a method breaks its binding.
	/// </summary>
	internal unsafe struct MaterialPtrNative
	{
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_Delete( void* thisPtr );

		/// <summary>
		/// The return type is IntPtr rather than string, so the marshaler neither copies nor
		/// releases the native text, and the caller converts it itself.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr OgreMaterialPtr_getName( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr OgreMaterialPtr_getOrigin( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMaterialPtr_createTechnique( void* thisPtr );

		/// <summary>
		/// The index is passed through with no managed bounds check;
		/// OgreMaterialPtr_getNumTechniques gives the count to stay under.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_removeTechnique( void* thisPtr, int index );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_load( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMaterialPtr_getBestTechnique( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_touch( void* thisPtr );

		/// <summary>
		/// I1 marshals the result as a single byte, which matches a one-byte native bool rather
		/// than the default four-byte Win32 BOOL.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgreMaterialPtr_isTransparent( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgreMaterialPtr_getReceiveShadows( void* thisPtr );
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_setReceiveShadows( void* thisPtr, [MarshalAs( UnmanagedType.I1 )] bool enabled );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_setShadowTextureCasterMaterial( void* thisPtr, void* val );
		
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern int OgreMaterialPtr_getNumTechniques( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMaterialPtr_getTechnique( void* thisPtr, int index );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern bool OgreMaterialPtr_isManuallyLoaded( void* thisPtr );

		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void OgreMaterialPtr_removeAllTechniques( void* thisPtr );

		/// <summary>
		/// newName is marshaled as a null-terminated ANSI string for the duration of the call, and
		/// the result is a raw native pointer.
		/// </summary>
		[DllImport( "OgreMain.dll", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* OgreMaterialPtr_clone( void* thisPtr,
			[MarshalAs( UnmanagedType.LPStr )] string newName );
	}
}
