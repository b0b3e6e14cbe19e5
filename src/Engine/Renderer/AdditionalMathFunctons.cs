/*
 * Applies a 4x4 or 3x3 matrix to a strided array of 3D vectors held in unmanaged memory by calling
 * native routines. Each public method first converts the engine matrix to the OGRE matrix type,
 * then passes the pointer, vertex count and byte stride through unchanged.
 */
using System;
using System.Text;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	public static class AdditionalMathFunctons
	{
		[DllImport( @"OgreMain", CallingConvention = CallingConvention.Cdecl )]
		static extern void AdditionalMathFunctions_Vec3ArrayMultiplyMat4( IntPtr vertices,
			int vertexCount, int strideInBytes, ref Ogre.Matrix4 transform );

		[DllImport( @"OgreMain", CallingConvention = CallingConvention.Cdecl )]
		static extern void AdditionalMathFunctions_Vec3ArrayMultiplyMat3( IntPtr vertices,
			int vertexCount, int strideInBytes, ref Ogre.Matrix3 transform );

		public static void Vec3ArrayMultiplyMat4( IntPtr vertices, int vertexCount, int strideInBytes, ref Mat4 transform )
		{
			Ogre.Matrix4 matrix;
			// The conversion is required because the native entry point takes the OGRE matrix by
			// reference, not the engine Mat4.
			Ogre.Matrix4.Convert( ref transform, out matrix );
			AdditionalMathFunctions_Vec3ArrayMultiplyMat4( vertices, vertexCount, strideInBytes, ref matrix );
		}

		public static void Vec3ArrayMultiplyMat3( IntPtr vertices, int vertexCount, int strideInBytes, ref Mat3 transform )
		{
			Ogre.Matrix3 matrix;
			Ogre.Matrix3.Convert( ref transform, out matrix );
			AdditionalMathFunctions_Vec3ArrayMultiplyMat3( vertices, vertexCount, strideInBytes, ref matrix );
		}
	}
}
