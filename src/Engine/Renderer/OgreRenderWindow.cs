/*
 * Gives a render window's render target pointer for use with the OgreRenderTarget calls, and
 * notifies the native window that it moved or was resized.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderWindow
	{
		[DllImport("OgreMain", EntryPoint = "OgreRenderWindow_castToRenderTarget", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* castToRenderTarget(
			void* _this);

		/// <summary>
		/// The fullScreen flag travels as one byte with the notification.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRenderWindow_windowMovedOrResized", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void windowMovedOrResized(
			void* _this,
			[MarshalAs(UnmanagedType.U1)] bool fullScreen);
	}
}
