/*
 * Declares native helpers that answer questions about a pixel format: bytes per element, alpha,
 * floating point, compression, depth, and that unpack one pixel into four float channels. They
 * take no object pointer and need no unsafe context, since every argument is a value or IntPtr.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct PixelUtil
	{
		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_getNumElemBytes", CallingConvention = NativeLibrary.convention )]
		public static extern int getNumElemBytes( PixelFormat format );

		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_hasAlpha", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool hasAlpha( PixelFormat format );

		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_isFloatingPoint", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isFloatingPoint( PixelFormat format );

		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_isCompressed", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isCompressed( PixelFormat format );

		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_isDepth", CallingConvention = NativeLibrary.convention )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool isDepth( PixelFormat format );

		[DllImport( NativeLibrary.library, EntryPoint = "OgrePixelUtil_unpackColour", CallingConvention = NativeLibrary.convention )]
		public static extern void unpackColour( out float r, out float g, out float b, out float a,
			PixelFormat srcFormat, IntPtr src );
	}
}
