/*
 * Declares the native particle-system functions of the OgreMain library as Cdecl P/Invoke entry
 * points, every one taking the native system pointer first. Besides property getters and setters,
 * it exposes the emitter and affector collections through a count, an indexed getter, add-by-type,
 * remove-by-index, and direct clear and push_back calls on the underlying lists. Strings cross the
 * boundary in different ways: the material name goes out as a UTF-16 LPWStr, emitter and affector
 * type names use the default DllImport string marshaling, and strings coming back arrive as raw
 * IntPtr values the caller converts. All booleans are marshaled as one-byte values in both
 * directions.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Static-only grouping of the particle-system entry points; it has no fields, and each call
	/// acts on the native object whose pointer is passed.
	/// </summary>
	struct OgreParticleSystem
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToStringInterface( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_castToMovableObject", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToMovableObject( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getOrigin", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getOrigin( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getSpeedFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getSpeedFactor( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setSpeedFactor", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSpeedFactor( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumParticles", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumParticles( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumEmitters", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumEmitters( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getEmitter( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_addEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* addEmitter( void* _this, string emitterType );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_removeEmitter", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeEmitter( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_emitters_clear", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void emitters_clear( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_emitters_push_back", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void emitters_push_back( void* _this, void* emitter );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getNumAffectors", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getNumAffectors( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getAffector( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_addAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* addAffector( void* _this, string affectorType );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_removeAffector", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void removeAffector( void* _this, int index );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_affectors_clear", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void affectors_clear( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_affectors_push_back", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void affectors_push_back( void* _this, void* affector );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getParticleQuota", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getParticleQuota( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setParticleQuotaWithUpdating", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setParticleQuotaWithUpdating( void* _this, int value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getAutomaticQuota", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getAutomaticQuota( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setAutomaticQuota", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAutomaticQuota( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getMaterialName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setMaterialName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setMaterialName( void* _this, [MarshalAs( UnmanagedType.LPWStr )]string value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getDefaultDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDefaultDimensions( void* _this, out Engine.MathEx.Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setDefaultDimensions", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDefaultDimensions( void* _this, ref Engine.MathEx.Vec2 value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getCullIndividually( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setCullIndividually", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setCullIndividually( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getSortingEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setSortingEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setSortingEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getKeepParticlesInLocalSpace", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getKeepParticlesInLocalSpace( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setKeepParticlesInLocalSpace", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setKeepParticlesInLocalSpace( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getRenderer", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getRenderer( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_getUpdateWhenItNotInView", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getUpdateWhenItNotInView( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleSystem_setUpdateWhenItNotInView", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setUpdateWhenItNotInView( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );
	}
}
