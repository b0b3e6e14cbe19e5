using Engine.Utils;
using System;
using System.ComponentModel;
using Engine.MathEx;
using OgreInterop2;

namespace Engine.Renderer
{
#if !FREE_SDK
	[EditorBrowsable( EditorBrowsableState.Never )]
#endif
	public static unsafe class _RendererAddition
	{
		public static void YUVToRGBConverter_Convert( int yWidth, int yHeight, int yStride, int uvWidth, int uvHeight, int uvStride,
			IntPtr ySrc, IntPtr uSrc, IntPtr vSrc, int destBufferSizeX, IntPtr destBuffer )
		{
			YuvToRgbConverter.Convert( yWidth, yHeight, yStride, uvWidth, uvHeight, uvStride, ySrc, uSrc, vSrc,
				destBufferSizeX, destBuffer );
		}
	}
}
