/*
 * Binds native calls for a particle affector that deflects particles off a plane. A generic
 * affector handle is cast first, and the result is then used with getters and setters for the
 * plane point, the plane normal and the bounce value. Vectors cross as Vec3 structs through out or
 * ref, so Vec3's memory layout must match the native three-float vector.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Interop.DeflectorPlane
{
	internal struct DeflectorPlaneAffectorInterop
	{
		/// <summary>
		/// Turns a generic particle affector pointer into the deflector-plane pointer that every
		/// other call here expects.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* OgreDeflectorPlaneAffector_castFromParticleAffector( void* particleAffector );

		/// <summary>
		/// The native side fills value, so the caller does not need to initialize it.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_getPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreDeflectorPlaneAffector_getPlanePoint( void* affector, out Vec3 value );

		/// <summary>
		/// Passed by ref so that the struct crosses as an address rather than as a copy on the
		/// stack.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_setPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreDeflectorPlaneAffector_setPlanePoint( void* affector, ref Vec3 value );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_getPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreDeflectorPlaneAffector_getPlaneNormal( void* affector, out Vec3 value );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_setPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreDeflectorPlaneAffector_setPlaneNormal( void* affector, ref Vec3 value );

		/// <summary>
		/// Bounce crosses as a plain float in both directions, with no conversion.
		/// </summary>
		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_getBounce", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float OgreDeflectorPlaneAffector_getBounce( void* affector );

		[DllImport( "OgreNativeWrapper.dll", EntryPoint = "OgreDeflectorPlaneAffector_setBounce", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void OgreDeflectorPlaneAffector_setBounce( void* affector, float value );
	}
}
