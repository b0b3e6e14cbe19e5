/*
 * Declares Cdecl P/Invoke bindings into OgreMain for a native particle-system handle. They let
 * callers cast the handle to its base interfaces, read and set speed, quota, material, default
 * particle size and several boolean flags, and manage the emitter and affector lists by index or
 * by pointer. Each function takes the particle-system pointer first, and the struct only groups
 * static declarations. Booleans cross as single bytes in both directions. Vec2 sizes travel by
 * reference, so the native side reads or fills the caller's struct directly.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop
{
	internal struct ParticleSystemNative
	{
		/// <summary>
		/// Returns a separate pointer that views the same object as the other type. That result,
		/// not the particle-system pointer, is what calls expecting a string interface or movable
		/// object must receive. The same applies to castToMovableObject below.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToStringInterface( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToMovableObject( void* particleSystem );

		/// <summary>
		/// The origin comes back as a raw IntPtr with no conversion or freeing by the marshaler, so
		/// interpreting it is up to the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getOrigin( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getSpeedFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getSpeedFactor( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setSpeedFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpeedFactor( void* particleSystem, float speedFactor );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumParticles", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumParticles( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumEmitters", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumEmitters( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getEmitter( void* particleSystem, int index );

		/// <summary>
		/// With no MarshalAs attribute, the type name goes out under the default DllImport string
		/// marshaling. That default is ANSI, one byte per character, rather than the UTF-16 used by
		/// the LPWStr parameters in this file. The same holds for addAffector. The new emitter
		/// comes back as a bare pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_addEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* addEmitter( void* particleSystem, string emitterType );

		/// <summary>
		/// Emitters are addressed by position in the range zero to getNumEmitters minus one.
		/// Removing one shifts the indexes of those after it, so loops that remove entries should
		/// run from the end.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_removeEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeEmitter( void* particleSystem, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_emitters_clear", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void emitters_clear( void* particleSystem );

		/// <summary>
		/// Appends an existing emitter pointer rather than creating one. Together with
		/// emitters_clear, this lets a caller rebuild the emitter list in a chosen order from
		/// pointers it already holds. The affector pair below works the same way.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_emitters_push_back", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void emitters_push_back( void* particleSystem, void* emitter );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumAffectors", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumAffectors( void* particleSystem );

		/// <summary>
		/// Affectors use their own index range, from zero to getNumAffectors minus one, separate
		/// from the emitter indexes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getAffector( void* particleSystem, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_addAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* addAffector( void* particleSystem, string affectorType );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_removeAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeAffector( void* particleSystem, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_affectors_clear", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void affectors_clear( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_affectors_push_back", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void affectors_push_back( void* particleSystem, void* affector );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getParticleQuota", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getParticleQuota( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setParticleQuotaWithUpdating", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setParticleQuotaWithUpdating( void* particleSystem, int quota );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getAutomaticQuota", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getAutomaticQuota( void* particleSystem );

		/// <summary>
		/// Bool parameters are marshaled as a single byte with U1, matching the one-byte bool
		/// returns of the paired getters. This pattern repeats for every setter in this struct.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setAutomaticQuota", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAutomaticQuota( void* particleSystem, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getMaterialName( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setMaterialName( void* particleSystem, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// The out parameter passes the address of the caller's Vec2, so the native side writes the
		/// width and height directly into it. This depends on Vec2 having a matching field layout.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getDefaultDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDefaultDimensions( void* particleSystem, out Vec2 dimensions );

		/// <summary>
		/// ref passes a pointer to the caller's Vec2, so the value is read in place rather than
		/// copied into a new native buffer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setDefaultDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDefaultDimensions( void* particleSystem, ref Vec2 dimensions );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getCullIndividually( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCullIndividually( void* particleSystem, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getSortingEnabled( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSortingEnabled( void* particleSystem, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getKeepParticlesInLocalSpace", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getKeepParticlesInLocalSpace( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setKeepParticlesInLocalSpace", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setKeepParticlesInLocalSpace( void* particleSystem, [MarshalAs( UnmanagedType.U1 )] bool value );

		/// <summary>
		/// Returns the renderer as a bare native pointer that belongs to the particle system, not
		/// to the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getRenderer", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getRenderer( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getUpdateWhenItNotInView", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool getUpdateWhenItNotInView( void* particleSystem );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setUpdateWhenItNotInView", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setUpdateWhenItNotInView( void* particleSystem, [MarshalAs( UnmanagedType.U1 )] bool value );
	}
}
