/*
 * Marshals quaternion and 4x4 matrix values between the engine's math types and blittable structs
 * for calls into the native OgreMain library. It also reads Unicode strings that native code
 * returns as pointers. Matrices are transposed when copied out to the native layout and transposed
 * back when read in, so a round trip gives back the original Mat4.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Engine.FileSystem;
using Engine.Renderer;

namespace OgreInterop2
{
	/// <summary>
	/// The fields are laid out in sequence as w, x, y, z, so the native side sees w first; the copy
	/// methods map fields by name, which handles Quat's X, Y, Z, W order.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	struct QuaternionData
	{
		float w, x, y, z;

		public QuaternionData( float _w, float _x, float _y, float _z )
		{
			w = _w;
			x = _x;
			y = _y;
			z = _z;
		}

		public static readonly QuaternionData Identity = new QuaternionData( 1, 0, 0, 0 );

		public static void CopyFromQuat( ref Quat source, out QuaternionData result )
		{
			result.x = source.X;
			result.y = source.Y;
			result.z = source.Z;
			result.w = source.W;
		}

		public static void CopyToQuat( ref QuaternionData source, out Quat result )
		{
			result = new Quat( source.x, source.y, source.z, source.w );
		}
	}

	/// <summary>
	/// The struct holds four Vec4 rows laid out one after another, 16 floats in total, in row
	/// order.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, CharSet = CharSet.Unicode )]
	struct Matrix4Data
	{
		internal Vec4 Row0, Row1, Row2, Row3;

		public Matrix4Data( float _m00, float _m01, float _m02, float _m03,
			 float _m10, float _m11, float _m12, float _m13,
			 float _m20, float _m21, float _m22, float _m23,
			 float _m30, float _m31, float _m32, float _m33 )
		{
			Row0 = new Vec4( _m00, _m01, _m02, _m03 );
			Row1 = new Vec4( _m10, _m11, _m12, _m13 );
			Row2 = new Vec4( _m20, _m21, _m22, _m23 );
			Row3 = new Vec4( _m30, _m31, _m32, _m33 );
		}

		public static readonly Matrix4Data Identity = new Matrix4Data( 1, 0, 0, 0,
			0, 1, 0, 0,
			0, 0, 1, 0,
			0, 0, 0, 1 );

		//convert to ogre matrix format
		public void TransposeInPlace()
		{
			// Swaps each of the six pairs above and below the diagonal exactly once, for example
			// m01 with m10 and m23 with m32; the diagonal stays as it is.
			float temp;

			temp = Row0.Y;
			Row0.Y = Row1.X;
			Row1.X = temp;

			temp = Row0.Z;
			Row0.Z = Row2.X;
			Row2.X = temp;

			temp = Row0.W;
			Row0.W = Row3.X;
			Row3.X = temp;

			temp = Row1.Z;
			Row1.Z = Row2.Y;
			Row2.Y = temp;

			temp = Row1.W;
			Row1.W = Row3.Y;
			Row3.Y = temp;

			temp = Row2.W;
			Row2.W = Row3.Z;
			Row3.Z = temp;
		}

		public static void CopyFromMat4( ref Mat4 source, out Matrix4Data result )
		{
			result.Row0 = source.Item0;
			result.Row1 = source.Item1;
			result.Row2 = source.Item2;
			result.Row3 = source.Item3;
			// Rows are copied as they are and then transposed, so the native struct holds the
			// transpose of the source Mat4.
			result.TransposeInPlace();
		}

		public unsafe static void CopyToMat4( Matrix4Data* source, out Mat4 result )
		{
			// Reads the rows through the pointer, builds a Mat4 and transposes it, which undoes
			// the transpose done in CopyFromMat4.
			result = new Mat4( source->Row0, source->Row1, source->Row2, source->Row3 );
			result.Transpose();
		}
	}

	struct NativeBridge
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNativeWrapper_CheckNativeBridge", CallingConvention = CallingConvention.Cdecl )]
		public static extern void CheckNativeBridge( int apiVersion );

		[DllImport( "OgreMain", EntryPoint = "OgreNativeWrapper_FreeOutString", CallingConvention = CallingConvention.Cdecl )]
		public static extern void FreeOutString( IntPtr outStringPointer );

		public static string ReadOutString( IntPtr buffer )
		{
			// A zero pointer gives null; otherwise the null-terminated UTF-16 text is copied into
			// a managed string before FreeOutString releases the native buffer, so each pointer
			// can be read only once.
			if( buffer != IntPtr.Zero )
			{
				string result = Marshal.PtrToStringUni( buffer );
				FreeOutString( buffer );
				return result;
			}
			return null;
		}
	}
}
