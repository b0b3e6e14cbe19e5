/*
 * Binds an area emitter's size accessors together with a native cast from a generic particle
 * emitter pointer.
 */
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreAreaEmitter
	{
		/// <summary>
		/// The cast runs on the native side, so the returned pointer, not source, is the one to
		/// pass as _this to getSize and setSize.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_castFromParticleEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* castFromParticleEmitter( void* source );

		/// <summary>
		/// The size is copied into the caller's Vec3 through the out parameter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_getSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getSize( void* _this, out Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_setSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern void setSize( void* _this, ref Vec3 value );
	}
}
