/*
 * Queries the native library about a pixel format: bytes per element, alpha, floating-point,
 * compressed and depth flags, plus unpacking one pixel into four floats. None of these takes an
 * object pointer; each receives the PixelFormat by value.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Ogre.PixelUtil Wrapper.
	/// </summary>
	unsafe struct OgrePixelUtil
	{
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_getNumElemBytes", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getNumElemBytes( PixelFormat format );
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_hasAlpha", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool hasAlpha( PixelFormat format );
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_isFloatingPoint", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool isFloatingPoint( PixelFormat format );
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_isCompressed", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool isCompressed( PixelFormat format );
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_isDepth", CallingConvention = CallingConvention.Cdecl )]
		[return : MarshalAs( UnmanagedType.I1 )]
		public static extern bool isDepth( PixelFormat format );
		/// <summary>
		/// The outputs come first: r, g, b and a are written through out, then pf tells the native
		/// code how to read the pixel at src. Nothing here checks that src points to at least
		/// getNumElemBytes(pf) bytes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePixelUtil_unpackColour", CallingConvention = CallingConvention.Cdecl )]
		public static extern void unpackColour( out System.Single r, out System.Single g, out System.Single b, out System.Single a, PixelFormat pf, IntPtr src );
	}
}
