/*
 * Wraps one native particle emitter that belongs to a particle system and exposes its settings as
 * properties for the property editor. Every getter and setter forwards straight to the native
 * emitter, so the managed object caches no values and a change made on either side is seen at
 * once. Angles cross the boundary as radians and are shown as degrees, while vectors, ranges and
 * colors are copied in and out through pointers or ref and out parameters. ParticleSystem builds
 * the concrete subclasses by reflection and keeps them in its emitter list.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Drawing.Design;
using Engine.MathEx;
using OgreInterop2;

namespace Engine.Renderer
{
	#region ParticleEmitter (class)

	public abstract class ParticleEmitter
	{
		/// <summary>
		/// The particle system that created this wrapper. It is set once in the constructor and
		/// never changed here.
		/// </summary>
		internal ParticleSystem ownerSystem;
		/// <summary>
		/// Pointer to the native emitter that every property reads and writes. ParticleSystem sets
		/// it to null when the editor destroys the emitter, and it checks for a zero pointer to
		/// recognize an emitter that was already destroyed.
		/// </summary>
		internal unsafe ParticleEmitterNative* nativeEmitter;

		/// <summary>
		/// Subclasses must keep a constructor with exactly the parameters (ParticleSystem, IntPtr),
		/// because ParticleSystem finds it by reflection with that signature, whether it is public
		/// or not.
		/// </summary>
		internal unsafe ParticleEmitter( ParticleSystem particleSystem, IntPtr ogreParticleEmitter )
		{
			this.ownerSystem = particleSystem;
			this.nativeEmitter = ( ParticleEmitterNative* )ogreParticleEmitter;
		}

		[Browsable( false )]
		public unsafe bool Enable
		{
			get { return ParticleEmitterNative.getEnabled( nativeEmitter ); }
			set { ParticleEmitterNative.setEnabled( nativeEmitter, value ); }
		}

		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		[Description( "The position of this emitter relative to the particle system center." )]
		public unsafe Vec3 Position
		{
			// The native getter returns a pointer to its vector, and dereferencing it copies the
			// three components out, so the returned Vec3 does not follow later changes. This only
			// works if Vec3 has the same memory layout as the native vector.
			get { return *( Vec3* )ParticleEmitterNative.getPosition( nativeEmitter ); }
			set { ParticleEmitterNative.setPosition( nativeEmitter, ref value ); }
		}

		[DefaultValue( typeof( Vec3 ), "1 0 0" )]
		[Description( "The direction of the emitter." )]
		public unsafe Vec3 Direction
		{
			get { return *( Vec3* )ParticleEmitterNative.getDirection( nativeEmitter ); }
			set { ParticleEmitterNative.setDirection( nativeEmitter, ref value ); }
		}

		[DefaultValue( typeof( Degree ), "0" )]
		[Description( "The maximum angle away from the emitter direction which particle will be emitted." )]
		public unsafe Degree Angle
		{
			// The native side stores radians. Setting 90 degrees passes about 1.5708 to the native
			// emitter, and reading it back turns that value into 90 degrees again.
			get { return new Radian( ParticleEmitterNative.getAngle( nativeEmitter ) ).InDegrees(); }
			set { ParticleEmitterNative.setAngle( nativeEmitter, (float)value.InRadians() ); }
		}

		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.0f, 10.0f )]
		[DefaultValue( typeof( Range ), "1 1" )]
		[Description( "The maximum angle which the initial particle direction can deviate from the emitters base direction." )]
		public unsafe Range ParticleVelocity
		{
			get
			{
				Range result;
				// The native call fills the range through the out parameter, so no managed Range
				// is kept between reads.
				ParticleEmitterNative.getParticleVelocity( nativeEmitter, out result );
				return result;
			}
			set { ParticleEmitterNative.setParticleVelocity( nativeEmitter, ref value ); }
		}

		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 1.0f, 100.0f )]
		[DefaultValue( 10.0f )]
		[Description( "The emission rate for this emitter." )]
		public unsafe float EmissionRate
		{
			get { return ParticleEmitterNative.getEmissionRate( nativeEmitter ); }
			set { ParticleEmitterNative.setEmissionRate( nativeEmitter, value ); }
		}

		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.0f, 50.0f )]
		[DefaultValue( typeof( Range ), "5 5" )]
		[Description( "The lifetime of all particles emitted." )]
		public unsafe Range TimeToLive
		{
			get
			{
				Range result;
				ParticleEmitterNative.getTimeToLive( nativeEmitter, out result );
				return result;
			}
			set { ParticleEmitterNative.setTimeToLive( nativeEmitter, ref value ); }
		}

		[DefaultValue( typeof( ColorValueRange ), "255 255 255; 255 255 255" )]
		[Description( "The initial color of particles emitted." )]
		public unsafe ColorValueRange Color
		{
			get
			{
				ColorValue minimum, maximum;
				// The native emitter keeps the minimum and maximum colors as two separate values,
				// and the getter combines them into one ColorValueRange.
				ParticleEmitterNative.getColourRange( nativeEmitter, out minimum, out maximum );
				return new ColorValueRange( minimum, maximum );
			}
			set
			{
				// The two colors are copied into local variables because a property value cannot
				// be passed by ref.
				ColorValue minimum = value.Minimum;
				ColorValue maximum = value.Maximum;
				ParticleEmitterNative.setColourRange( nativeEmitter, ref minimum, ref maximum );
			}
		}

		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.0f, 10.0f )]
		[DefaultValue( typeof( Range ), "0 0" )]
		[Description( "The duration of the emitter." )]
		public unsafe Range Duration
		{
			get
			{
				Range result;
				ParticleEmitterNative.getDuration( nativeEmitter, out result );
				return result;
			}
			set { ParticleEmitterNative.setDuration( nativeEmitter, ref value ); }
		}

		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.0f, 10.0f )]
		[DefaultValue( typeof( Range ), "0 0" )]
		[Description( "The duration of the emitter from when it is created or re-enabled." )]
		public unsafe Range RepeatDelay
		{
			get
			{
				Range result;
				ParticleEmitterNative.getRepeatDelay( nativeEmitter, out result );
				return result;
			}
			set { ParticleEmitterNative.setRepeatDelay( nativeEmitter, ref value ); }
		}

		[Browsable( false )]
		public unsafe float RepeatDelayRemain
		{
			// This value is read-only and comes from the native emitter's own countdown.
			get { return ParticleEmitterNative.getRepeatDelayRemain( nativeEmitter ); }
		}

		/// <summary>
		/// Type name of the emitter.
		/// </summary>
		public unsafe override string ToString()
		{
			// Returns the emitter's native type name, such as "Box", which is the same key
			// ParticleSystemManager uses to choose the wrapper class.
			return NativeBridge.ReadOutString( ParticleEmitterNative.getType( nativeEmitter ) );
		}

		/// <summary>
		/// Determines whether this emitter is emitted always.
		/// </summary>
		public bool IsAlwaysEmitted()
		{
			// The method returns false only when the emitter has a nonzero duration and no repeat
			// delay. For example, a Duration of 2..2 with a RepeatDelay of 0..0 gives false, while
			// the same Duration with a RepeatDelay of 1..1, or any zero Duration, gives true.
			if( Duration != new Range( 0, 0 ) && RepeatDelay == new Range( 0, 0 ) )
				return false;
			return true;
		}
	}

	#endregion
}
