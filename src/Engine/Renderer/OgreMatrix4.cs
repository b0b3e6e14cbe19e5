/*
 * Holds a 4x4 float matrix as four Vec4 rows in sequential memory order. It converts to and from
 * the engine's Mat4 by copying the four vectors and then transposing, so each conversion flips the
 * element order that the other one produced.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential )]
	internal unsafe struct OgreMatrix4
	{
		internal Vec4 mat0;
		internal Vec4 mat1;
		internal Vec4 mat2;
		internal Vec4 mat3;

		public static readonly OgreMatrix4 Identity = new OgreMatrix4( 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1, 0, 0, 0, 0, 1 );

		public OgreMatrix4( float xx, float xy, float xz, float xw, float yx, float yy, float yz, float yw, float zx,
							float zy, float zz, float zw, float wx, float wy, float wz, float ww )
		{
			mat0 = new Vec4( xx, xy, xz, xw );
			mat1 = new Vec4( yx, yy, yz, yw );
			mat2 = new Vec4( zx, zy, zz, zw );
			mat3 = new Vec4( wx, wy, wz, ww );
		}

		/// <summary>
		/// Swaps each of the six pairs of elements that mirror across the diagonal, in place; the
		/// four diagonal elements stay where they are.
		/// </summary>
		public void Transpose()
		{
			float t = mat0.Y;
			mat0.Y = mat1.X;
			mat1.X = t;

			t = mat0.Z;
			mat0.Z = mat2.X;
			mat2.X = t;

			t = mat0.W;
			mat0.W = mat3.X;
			mat3.X = t;

			t = mat1.Z;
			mat1.Z = mat2.Y;
			mat2.Y = t;

			t = mat1.W;
			mat1.W = mat3.Y;
			mat3.Y = t;

			t = mat2.W;
			mat2.W = mat3.Z;
			mat3.Z = t;
		}

		public static void Convert( ref Mat4 mat, out OgreMatrix4 result )
		{
			result.mat0 = mat.Item0;
			result.mat1 = mat.Item1;
			result.mat2 = mat.Item2;
			result.mat3 = mat.Item3;
			result.Transpose();
		}

		/// <summary>
		/// Reads the matrix through a raw pointer, so the caller must pass the valid address of a
		/// matrix.
		/// </summary>
		public static void Convert( OgreMatrix4* mat, out Mat4 result )
		{
			result = new Mat4( mat->mat0, mat->mat1, mat->mat2, mat->mat3 );
			result.Transpose();
		}
	}
}
