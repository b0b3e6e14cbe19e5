/*
 * Imports native calls that convert a generic particle-emitter pointer to a hollow-ellipsoid
 * emitter and read or write its inner size.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreHollowEllipsoidEmitter
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHollowEllipsoidEmitter_castFromParticleEmitter")]
		public static unsafe extern void* castFromParticleEmitter( void* source );

		/// <summary>
		/// Native code writes the size into the caller's Vec3, so its layout must match the native
		/// vector.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHollowEllipsoidEmitter_getInnerSize")]
		public static unsafe extern void getInnerSize( void* _this,
			out Vec3 value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHollowEllipsoidEmitter_setInnerSize")]
		public static unsafe extern void setInnerSize( void* _this,
			ref Vec3 value );
	}
}
