/*
 * Wraps a native GPU program pointer with cdecl OgreMain entry points that read and change its
 * name, source, source file, syntax code, type and language, and that report load and compile
 * status. Each text getter returns a raw IntPtr rather than a string, so the caller converts it
 * and the marshaller never frees native memory. Each text setter sends UTF-16 through LPWStr.
 * Booleans travel as single bytes to match the native bool, and Delete releases the wrapped
 * pointer.
 */
using System;

namespace OgreInterop
{
	unsafe struct GpuProgramPtrNative
	{
		/// <summary>
		/// Returns another untyped native pointer derived from the program; its type is not visible
		/// on this side, so it must only go to functions that expect that interface.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_castToStringInterface", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* castToStringInterface( void* program );
		/// <summary>
		/// After this call the program pointer is released and must not be passed to any other
		/// function in this struct.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getName( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getOrigin", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getOrigin( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getSource( void* program );
		/// <summary>
		/// setSource, setSourceFile and setSyntaxCode each send a UTF-16 copy that the marshaller
		/// frees after the call, so the native side must copy the text if it needs it afterwards.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setSource( void* program, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )] string source );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSourceFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getSourceFile( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSourceFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setSourceFile( void* program, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )] string fileName );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getSyntaxCode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getSyntaxCode( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setSyntaxCode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setSyntaxCode( void* program, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )] string syntaxCode );
		/// <summary>
		/// touch reports its outcome as a one-byte bool: a zero byte reads as false and any nonzero
		/// byte as true.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_touch", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool touch( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getLanguage", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getLanguage( void* program );
		/// <summary>
		/// The program type enum is marshaled as its integer value, so getType and setType depend
		/// on the same numbering on both sides.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static Engine.Renderer.GpuProgramType getType( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_setType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setType( void* program, Engine.Renderer.GpuProgramType type );
		/// <summary>
		/// hasCompileError and hasLoadedFromShaderCache both return one-byte bools, so each needs
		/// the U1 return attribute to read the native value correctly.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_hasCompileError", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool hasCompileError( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_getDefaultParameters", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* getDefaultParameters( void* program );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramPtr_hasLoadedFromShaderCache", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool hasLoadedFromShaderCache( void* program );
	}
}
