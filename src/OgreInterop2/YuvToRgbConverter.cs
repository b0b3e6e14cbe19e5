using System;
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct YuvToRgbConverter
	{
		[DllImport( "OgreMain", EntryPoint = "YUVToRGBConverter_Convert", CallingConvention = CallingConvention.Cdecl )]
		public static extern void Convert(
			int yStrideBytes, int uStrideBytes, int vStrideBytes, int width, int height, int horizontalDataOffset,
			IntPtr yPointer, IntPtr uPointer, IntPtr vPointer,
			int rgbPitch, IntPtr rgb );
	}
}
