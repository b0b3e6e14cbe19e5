/*
 * Binds three cdecl functions of the native OgreMain library. Each one takes the native object as
 * a raw pointer that the managed side never checks.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	internal struct AreaEmitterNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_castFromParticleEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castFromParticleEmitter( void* emitter );

		/// <summary>
		/// The size comes back through an out parameter rather than a return value, so Vec3's
		/// layout must match the native one.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_getSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getSize( void* _this, out Vec3 __retval );

		[DllImport( "OgreMain", EntryPoint = "OgreAreaEmitter_setSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSize( void* _this, ref Vec3 size );
	}
}
