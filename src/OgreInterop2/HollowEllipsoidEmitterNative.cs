/*
 * Binds three cdecl functions of the native OgreMain library for an inner size. The native object
 * is passed as a raw pointer with no managed checking.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	internal struct HollowEllipsoidEmitterNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreHollowEllipsoidEmitter_castFromParticleEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castFromParticleEmitter( void* emitter );

		/// <summary>
		/// The Vec3 is read through an out parameter, while setInnerSize passes it by ref, so
		/// native code receives its address.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreHollowEllipsoidEmitter_getInnerSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getInnerSize( void* _this, out Vec3 __retval );

		[DllImport( "OgreMain", EntryPoint = "OgreHollowEllipsoidEmitter_setInnerSize", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setInnerSize( void* _this, ref Vec3 size );
	}
}
