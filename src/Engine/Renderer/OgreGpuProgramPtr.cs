/*
 * Binds a native GPU program handle in OgreMain. It reads name, origin and language, reads and
 * writes source text, source file, syntax code and program type, and queries compile status,
 * shader-cache status and the program's default parameters. Strings go in as UTF-16 through LPWStr
 * but come back as raw IntPtr, so the caller converts them itself. Delete releases the handle.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreGpuProgramPtr
	{
		/// <summary>
		/// Converts the program handle into a string-interface pointer for code that works through
		/// that interface.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castToStringInterface( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			Delete( void* _this );

		/// <summary>
		/// Returned as IntPtr rather than string, because a string return would make the marshaller
		/// free the native buffer with CoTaskMemFree. The caller reads the characters itself.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getOrigin( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSource", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getSource( void* _this );

		/// <summary>
		/// The new source text is sent as a null-terminated UTF-16 string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSource", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setSource( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSourceFile", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getSourceFile( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSourceFile", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setSourceFile( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSyntaxCode", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getSyntaxCode( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSyntaxCode", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setSyntaxCode( void* _this, [MarshalAs( UnmanagedType.LPWStr )] string value );

		/// <summary>
		/// The result crosses as a one-byte boolean.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_touch", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			touch( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getLanguage", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr
			getLanguage( void* _this );

		/// <summary>
		/// The enum return relies on GpuProgramType matching the native numbering.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getType", CallingConvention = CallingConvention.Cdecl )]
		public static extern GpuProgramType
			getType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setType", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setType( void* _this, GpuProgramType value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_hasCompileError", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			hasCompileError( void* _this );

		/// <summary>
		/// Returns an opaque native pointer to the program's default parameters.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getDefaultParameters", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			getDefaultParameters( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_hasLoadedFromShaderCache", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			hasLoadedFromShaderCache( void* _this );
	}
}
