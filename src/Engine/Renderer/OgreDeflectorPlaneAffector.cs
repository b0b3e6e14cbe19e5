/*
 * Exposes a native plane-deflector particle affector from the OgreMain library to managed code as
 * static Cdecl entry points. The struct holds no data. Each accessor takes the native object
 * pointer as _this, and that pointer is obtained by passing a generic particle affector pointer
 * through castFromParticleAffector.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreDeflectorPlaneAffector
	{
		/// <summary>
		/// Converts a generic particle affector pointer into the pointer that the accessors below
		/// take as _this.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castFromParticleAffector( void* source );

		/// <summary>
		/// The out parameter gives native code the address of the caller's Vec3 to fill. The
		/// setters pass theirs by ref.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getPlanePoint( void* _this, out Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setPlanePoint", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setPlanePoint( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			getPlaneNormal( void* _this, out Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setPlaneNormal", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setPlaneNormal( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_getBounce", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getBounce( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreDeflectorPlaneAffector_setBounce", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setBounce( void* _this, float value );
	}
}
