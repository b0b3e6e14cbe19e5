/*
 * Binds one native conversion routine that takes separate Y, U and V plane addresses, each with
 * its own size and stride.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct YUVToRGBConverter
	{
		/// <summary>
		/// Every buffer is a raw IntPtr, so it must stay valid and unmoved until the call returns.
		/// </summary>
		[DllImport(Wrapper.library, EntryPoint = "YUVToRGBConverter_Convert", CallingConvention = Wrapper.convention)]
		public static extern void Convert( int yWidth, int yHeight, int yStride, int uvWidth, int uvHeight, int uvStride,
			IntPtr ySrc, IntPtr uSrc, IntPtr vSrc, int destBufferSizeX, IntPtr destBuffer );
	}
}
