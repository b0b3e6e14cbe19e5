/*
 * Turns a native render texture pointer into its render target base pointer, computed natively
 * because a C++ base pointer can differ.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.Renderer;

namespace OgreInterop2
{
	internal struct RenderTextureNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreRenderTexture_castToRenderTarget", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToRenderTarget( void* thisObject );
	};
}
