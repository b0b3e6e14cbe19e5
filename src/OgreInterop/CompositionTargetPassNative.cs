/*
 * Declares P/Invoke entry points into the native OgreMain library for reading and changing a
 * compositor target pass. Each function takes the native pass as an untyped pointer in its first
 * argument. All calls use the cdecl convention, and nothing here holds state or checks the
 * pointer, so every call needs a live native pass. Enum values cross the boundary as their
 * underlying integers, and getters that return text give back a raw pointer for the caller to
 * convert.
 */
using System;

namespace OgreInterop
{
	unsafe struct CompositionTargetPassNative
	{
		/// <summary>
		/// The enum is marshaled as its underlying integer, so its member values must match the
		/// native enumeration exactly.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getInputMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static Engine.Renderer.CompositionTargetPass.PassInputMode getInputMode( void* pass );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setInputMode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setInputMode( void* pass, Engine.Renderer.CompositionTargetPass.PassInputMode mode );
		/// <summary>
		/// Returned as IntPtr rather than string, so the marshaller builds no managed string and
		/// does not try to free the native memory; the caller reads the text from the pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getOutputName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getOutputName( void* pass );
		/// <summary>
		/// The name goes out as UTF-16 through a temporary copy that the marshaller keeps only for
		/// the duration of the call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setOutputName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setOutputName( void* pass, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.LPWStr )] string name );
		/// <summary>
		/// U1 marshals bool as a single byte, matching a native C++ bool instead of the default
		/// four-byte Win32 BOOL.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getOnlyInitial", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		[return: System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool getOnlyInitial( void* pass );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setOnlyInitial", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setOnlyInitial( void* pass, [System.Runtime.InteropServices.MarshalAs( System.Runtime.InteropServices.UnmanagedType.U1 )] bool value );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getNumPasses", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static int getNumPasses( void* pass );
		/// <summary>
		/// Valid indices run from zero to getNumPasses minus one, and the index is not checked on
		/// this side; the result is an opaque native pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getPass", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* getPass( void* pass, int index );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_createPass", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void* createPass( void* pass );
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_getMaterialScheme", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static IntPtr getMaterialScheme( void* pass );
		/// <summary>
		/// Unlike setOutputName, this string has no MarshalAs, so it goes out in the default
		/// DllImport character set, which is ANSI, not UTF-16.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreCompositionTargetPass_setMaterialScheme", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void setMaterialScheme( void* pass, string scheme );
	}
}
