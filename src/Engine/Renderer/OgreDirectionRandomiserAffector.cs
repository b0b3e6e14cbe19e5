/*
 * Binds the native direction-randomiser particle affector in OgreMain. Randomness and scope are
 * floats and keep-velocity is a flag, and each has a getter and a setter. As with the other
 * affector binding, castFromParticleAffector turns a generic affector pointer into the _this
 * handle the accessors take.
 */
using System.Runtime.InteropServices;
using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	unsafe struct OgreDirectionRandomiserAffector
	{
		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_castFromParticleAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern void*
			castFromParticleAffector( void* source );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getRandomness", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getRandomness( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setRandomness", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setRandomness( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getScope", CallingConvention = CallingConvention.Cdecl )]
		public static extern float
			getScope( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setScope", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setScope( void* _this, float value );

		/// <summary>
		/// The native boolean is read as a single byte (UnmanagedType.U1) rather than the default
		/// four-byte Win32 BOOL, so both sides agree on its size.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_getKeepVelocity", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool
			getKeepVelocity( void* _this );

		/// <summary>
		/// The flag is passed as one byte as well, matching the getter.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreDirectionRandomiserAffector_setKeepVelocity", CallingConvention = CallingConvention.Cdecl )]
		public static extern void
			setKeepVelocity( void* _this, [MarshalAs( UnmanagedType.U1 )] bool value );
	}
}
