/*
 * Reads the watermark mode from the native renderer. GuiRenderer draws the watermark when the mode
 * is 0.
 */
using System.Runtime.InteropServices;

namespace OgreInterop
{
	internal static class WatermarkBindings
	{
		[DllImport( "OgreMain", EntryPoint = "OgreNativeWrapper_GetWatermarkMode", CallingConvention = CallingConvention.Cdecl )]
		public static extern int GetMode();
	}
}
