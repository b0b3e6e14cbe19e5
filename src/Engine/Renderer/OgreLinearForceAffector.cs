/*
 * Imports native calls that convert a generic particle-affector pointer to a linear-force
 * affector. They read or write how its force is applied and the force vector itself.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreLinearForceAffector
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLinearForceAffector_castFromParticleAffector")]
		public static unsafe extern void* castFromParticleAffector(
			void* source );

		/// <summary>
		/// The mode crosses as the managed enum, so its numeric values must equal the native ones.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLinearForceAffector_getForceApplication")]
		public static unsafe extern LinearForceAffector.ForceApplicationType getForceApplication( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLinearForceAffector_setForceApplication")]
		public static unsafe extern void setForceApplication( void* _this,
			LinearForceAffector.ForceApplicationType value );

		/// <summary>
		/// Native code fills the caller's Vec3 through the out parameter.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLinearForceAffector_getForceVector")]
		public static unsafe extern void getForceVector( void* _this,
			out Vec3 value );
		
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreLinearForceAffector_setForceVector")]
		public static unsafe extern void setForceVector( void* _this,
			ref Vec3 value );
	}
}
