/*
 * Sets shader constants by name on a native GPU program parameters object in OgreMain. It covers
 * scalars, vectors, matrices, float arrays and auto constants, with isConstantDefined to test
 * whether a name exists and Delete to release the object. Unlike the other bindings here, these
 * string parameters carry no MarshalAs attribute. They are therefore marshalled with the DllImport
 * default character set, which is ANSI rather than UTF-16.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreGpuProgramParametersSharedPtr
	{
		/// <summary>
		/// Releases the native object behind _this.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			Delete( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantFloat", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedConstantFloat( void* _this, string name, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantVec3", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedConstantVec3( void* _this, string name, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantVec4", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedConstantVec4( void* _this, string name, ref Vec4 value );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantMatrix4", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedConstantMatrix4( void* _this, string name, ref OgreMatrix4 value );

		/// <summary>
		/// value is an unmanaged pointer, so a managed float array must be pinned, for example with
		/// fixed, for the duration of the call. count and multiple are passed through unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedConstantFloatArray", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedConstantFloatArray( void* _this, string name, float* value, int count, int multiple );

		/// <summary>
		/// The enum is passed as its integer value, so AutoConstantType must keep the native
		/// numbering. extraInfo is an int here, while the Real variant below passes a float
		/// instead.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedAutoConstant", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedAutoConstant( void* _this, string name, GpuProgramParameters.AutoConstantType constantType, int extraInfo );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_setNamedAutoConstantReal", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setNamedAutoConstantReal( void* _this, string name, GpuProgramParameters.AutoConstantType constantType, float data );

		[DllImport( "OgreMain", EntryPoint = "OgreGpuProgramParametersSharedPtr_isConstantDefined", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			isConstantDefined( void* _this, string name );
	}
}
