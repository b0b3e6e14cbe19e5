/*
 * Declares one native call that converts planar Y, U and V image data into an RGB buffer.
 */
using System;
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct YuvToRgbConverter
	{
		/// <summary>
		/// The library name and convention are literals here rather than the shared NativeLibrary
		/// constants, so changing those constants does not affect this call.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "YUVToRGBConverter_Convert", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Convert(
			int yWidth, int yHeight, int yStride, int uvWidth, int uvHeight, int uvStride,
			IntPtr ySrc, IntPtr uSrc, IntPtr vSrc,
			int destBufferSizeX, IntPtr destBuffer );
	}
}
