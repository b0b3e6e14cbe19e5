/*
 * Converts a native render texture pointer into its render target pointer, so that
 * OgreRenderTarget calls such as addViewport can be used on it.
 */
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRenderTexture
	{
		[DllImport("OgreMain", EntryPoint = "OgreRenderTexture_castToRenderTarget", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* castToRenderTarget(
			void* _this);
	}
}
