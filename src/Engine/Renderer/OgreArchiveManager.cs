/*
 * Binds one native call that registers an archive factory pointer and, unlike the other bindings,
 * takes no instance pointer.
 */
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreArchiveManager
	{
		[DllImport( "OgreMain", EntryPoint = "OgreArchiveManager_addArchiveFactory", CallingConvention = CallingConvention.Cdecl )]
		public static extern void addArchiveFactory( void* factory );
	}
}
