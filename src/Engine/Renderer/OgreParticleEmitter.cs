/*
 * Exposes the native particle-emitter functions of the OgreMain library to managed code as static
 * Cdecl P/Invoke entry points, each taking the native emitter pointer as its first argument.
 * Properties come as getter and setter pairs: scalars pass by value, and Vec3, Range and
 * ColorValue values pass by reference or come back through out parameters. A few values return as
 * raw pointers that the caller reads itself. The struct keeps no state, so each call acts directly
 * on the native object the pointer names.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Holds only static extern declarations and no fields, so it is never used as a value; it just
	/// groups the emitter entry points under one name.
	/// </summary>
	struct OgreParticleEmitter
	{
		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_castToStringInterface", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* castToStringInterface( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getType", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getType( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getEnabled", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getEnabled( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setEnabled", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )]bool value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getPosition( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setPosition", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setPosition( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* getDirection( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setDirection", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDirection( void* _this, ref Vec3 value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getAngle", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getAngle( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setAngle", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setAngle( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getParticleVelocity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getParticleVelocity( void* _this, out Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setParticleVelocity", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setParticleVelocity( void* _this, ref Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getEmissionRate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getEmissionRate( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setEmissionRate", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setEmissionRate( void* _this, float value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getTimeToLive", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getTimeToLive( void* _this, out Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setTimeToLive", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setTimeToLive( void* _this, ref Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getColourRange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getColourRange( void* _this, out Engine.MathEx.ColorValue start, out Engine.MathEx.ColorValue end );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setColourRange", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setColourRange( void* _this, ref Engine.MathEx.ColorValue start, ref Engine.MathEx.ColorValue end );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getDuration", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getDuration( void* _this, out Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setDuration", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setDuration( void* _this, ref Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getRepeatDelay", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getRepeatDelay( void* _this, out Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_setRepeatDelay", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void setRepeatDelay( void* _this, ref Range value );

		[DllImport( "OgreMain", EntryPoint = "OgreParticleEmitter_getRepeatDelayRemain", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe float getRepeatDelayRemain( void* _this );
	}
}
