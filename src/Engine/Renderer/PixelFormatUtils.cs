/*
 * Static helpers that answer pixel format questions by forwarding each call to the native
 * PixelUtil. One more helper unpacks a single pixel into a ColorValue.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	public static class PixelFormatUtils
	{
		public static int GetNumElemBytes( PixelFormat format )
		{
			return OgreInterop2.PixelUtil.getNumElemBytes( format );
		}

		public static bool HasAlpha( PixelFormat format )
		{
			return OgreInterop2.PixelUtil.hasAlpha( format );
		}

		public static bool IsFloatingPoint( PixelFormat format )
		{
			return OgreInterop2.PixelUtil.isFloatingPoint( format );
		}

		public static bool IsCompressed( PixelFormat format )
		{
			return OgreInterop2.PixelUtil.isCompressed( format );
		}

		public static bool IsDepth( PixelFormat format )
		{
			return OgreInterop2.PixelUtil.isDepth( format );
		}

		/// <summary>
		/// Reads one pixel at source in the given format. The native call fills the four float
		/// channels that form the colour.
		/// </summary>
		public static void UnpackColor( PixelFormat format, IntPtr source, out ColorValue destination )
		{
			float r = 0, g = 0, b = 0, a = 1;
			OgreInterop2.PixelUtil.unpackColour( out r, out g, out b, out a, format, source );
			destination = new ColorValue( r, g, b, a );
		}
	}
}
