/*
 * Declares a native call that takes an unmanaged pixel box pointer and returns its data pointer,
 * pixel format, and row and slice pitches.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgrePixelBoxInterop
{
	internal struct PixelBoxInterop
	{
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgrePixelBox_getData", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgrePixelBox_getData( void* pixelBox, out IntPtr data, out PixelFormat format, out int rowPitch, out int slicePitch );
	}
}
