/*
 * Holds the native library name and calling convention shared by every binding.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct Wrapper
	{
		public const string library = "OgreMain";
		public const CallingConvention convention = CallingConvention.Cdecl;
	}
}
