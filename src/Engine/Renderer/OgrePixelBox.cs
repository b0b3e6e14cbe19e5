/*
 * Reads a native pixel box's description in one call: a raw data pointer, its PixelFormat, and its
 * row and slice pitch, all written through out parameters.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Ogre.PixelBox Wrapper.
	/// </summary>
	unsafe struct OgrePixelBox
	{
		[DllImport( "OgreMain", EntryPoint = "OgrePixelBox_getData", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getData( void* _this, out IntPtr data, out PixelFormat format, out System.Int32 rowPitch, out System.Int32 slicePitch );
	}
}
