/*
 * Declares cdecl entry points into OgreMain that release and edit a native GPU program parameter
 * set, which is passed as an untyped pointer in the first argument. The named setters take the
 * constant name as a string without MarshalAs, so it is marshaled in the default ANSI character
 * set, unlike the UTF-16 strings in the other bindings. Vector and matrix values go by reference,
 * so the native side reads the managed struct in place, and the struct layout must match.
 * getNamedConstantCount gives the count a caller can use to size the buffer handed to
 * getNamedConstantNames.
 */
using Engine;
using Engine.MathEx;

namespace OgreInterop
{
	unsafe struct GpuProgramParametersHandle
	{
		/// <summary>
		/// Releases the native parameter handle; the pointer must not be used in any later call.
		/// </summary>
		[System.Runtime.InteropServices.DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl )]
		public extern static void Delete( void* parameters );
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantFloat", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedConstantFloat( void* parameters, string name, float value );
		/// <summary>
		/// Passing by ref hands the native side a pointer to the caller's Vec3, pinned only for
		/// this call.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantVec3", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedConstantVec3( void* parameters, string name, ref Vec3 value );
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantVec4", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedConstantVec4( void* parameters, string name, ref Vec4 value );
		/// <summary>
		/// The OgreInterop2 matrix is sent by reference in the same way, so its memory layout must
		/// match the matrix the native side reads.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantMatrix4", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedConstantMatrix4( void* parameters, string name, ref OgreInterop2.Matrix4Data value );
		/// <summary>
		/// values is a raw pointer, so the caller must keep the floats pinned, for example inside a
		/// fixed block, and supply at least as many as count and multiple call for.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantFloatArray", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedConstantFloatArray( void* parameters, string name, float* values, int count, int multiple );
		/// <summary>
		/// The auto constant type enum crosses as an integer and extraInfo as an int;
		/// setNamedAutoConstantReal is the variant whose extra value is a float.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedAutoConstant", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedAutoConstant( void* parameters, string name, Engine.Renderer.GpuProgramParameters.AutoConstantType type, int extraInfo );
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedAutoConstantReal", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setNamedAutoConstantReal( void* parameters, string name, Engine.Renderer.GpuProgramParameters.AutoConstantType type, float extraInfo );
		/// <summary>
		/// The one-byte bool return matches a native C++ bool; reading it as a four-byte BOOL would
		/// take in stray bytes.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_isConstantDefined", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: global::System.Runtime.InteropServices.MarshalAsAttribute( global::System.Runtime.InteropServices.UnmanagedType.U1 )]
		public extern static bool isConstantDefined( void* parameters, string name );
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setIgnoreMissingParams", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void setIgnoreMissingParams( void* parameters, [global::System.Runtime.InteropServices.MarshalAs(global::System.Runtime.InteropServices.UnmanagedType.U1)]bool ignore );
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_getNamedConstantCount", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static int getNamedConstantCount( void* parameters );
		/// <summary>
		/// names is untyped, so nothing here checks its size; the caller must provide room for
		/// getNamedConstantCount entries in the layout the native side writes.
		/// </summary>
		[global::System.Runtime.InteropServices.DllImportAttribute("OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_getNamedConstantNames", CallingConvention = global::System.Runtime.InteropServices.CallingConvention.Cdecl)]
		public extern static void getNamedConstantNames( void* parameters, void* names );
	}
}
