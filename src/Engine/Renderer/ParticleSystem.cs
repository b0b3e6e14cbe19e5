/*
 * Wraps the emitters and affectors of a ParticleSystem around raw pointers handed in at
 * construction and exposes them as properties for a property grid. Each getter returns a zero or
 * default value while the pointer is null, and otherwise reads through the C.CA or b.bI calls.
 * Setters pass the value straight through. The Browsable, Description, DefaultValue, Editor and
 * EditorLimitsRange attributes decide how each property is shown and bounded in the editor.
 * IsAlwaysEmitted combines Duration and RepeatDelay to tell repeating or endless emitters apart
 * from one-shot ones.
 */
#region Using Directives

using System;
using System.Drawing;
using System.Drawing.Design;
using System.ComponentModel;

using Engine;
using Engine.FileSystem;
using Engine.MathEx;
using SupportClasses = Engine.SupportClasses;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Base class for emitters.
	/// </summary>
	/// <seealso cref="Engine.Renderer.ParticleSystem"/>
	/// <seealso cref="Engine.Renderer.ParticleAffector"/>
	/// <seealso cref="Engine.Renderer.ConeSectionEmitter"/>
	/// <seealso cref="Engine.Renderer.PointEmitter"/>
	/// <seealso cref="Engine.Renderer.BoxEmitter"/>
	/// <seealso cref="Engine.Renderer.SphereSurfaceEmitter"/>
	/// <seealso cref="Engine.Renderer.CircleEmitter"/>
	public abstract class ParticleEmitter
	{
		/// <summary>
		/// The owning system passed to the constructor; the code here only stores it.
		/// </summary>
		internal ParticleSystem parentSystem;
		/// <summary>
		/// Typed view of the constructor's pointer; every getter tests it for null before reading.
		/// </summary>
		internal unsafe C.CA* nativePtr;

		internal unsafe ParticleEmitter( ParticleSystem parent, IntPtr ptr )
		{
			parentSystem = parent;
			// The IntPtr is reinterpreted without any check, so a zero IntPtr leaves the field
			// null and every getter returns its default.
			nativePtr = (C.CA*)ptr.ToPointer();
		}

		/// <summary>
		/// Specifies whether the emitter is enabled.
		/// </summary>
		[Browsable( false )]
		public unsafe bool Enable
		{
			get
			{
				// Reports disabled rather than dereferencing a null pointer.
				if( nativePtr == null )
					return false;
				return C.CA.getEnabled( nativePtr );
			}
			set
			{
				C.CA.setEnabled( nativePtr, value );
			}
		}

		/// <summary>
		/// The position of this emitter relative to the particle system center.
		/// </summary>
		[Description( "The position of this emitter relative to the particle system center." )]
		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		public unsafe Vec3 Position
		{
			get
			{
				if( nativePtr == null )
					return Vec3.Zero;
				// The getter dereferences the returned pointer, so callers get a Vec3 value and
				// not a reference into the pointed-to data.
				return *C.CA.getPosition( nativePtr );
			}
			set
			{
				C.CA.setPosition( nativePtr, ref value );
			}
		}

		/// <summary>
		/// The direction of the emitter.
		/// </summary>
		[DefaultValue( typeof( Vec3 ), "1 0 0" )]
		[Description( "The direction of the emitter." )]
		public unsafe Vec3 Direction
		{
			get
			{
				if( nativePtr == null )
					return Vec3.Zero;
				return *C.CA.getDirection( nativePtr );
			}
			set
			{
				C.CA.setDirection( nativePtr, ref value );
			}
		}

		///<summary>
		/// The maximum angle away from the emitter direction which particle will be emitted.
		/// </summary>
		[DefaultValue( typeof( Degree ), "0" )]
		[Description( "The maximum angle away from the emitter direction which particle will be emitted." )]
		public unsafe Degree Angle
		{
			get
			{
				if( nativePtr == null )
					return 0;
				// The value is stored in radians and shown in degrees; for example, a stored
				// 1.5708 reads back as about 90.
				return new Radian( C.CA.getAngle( nativePtr ) ).InDegrees();
			}
			set
			{
				// Converted back to radians and narrowed to float, so 90 degrees is stored as
				// about 1.5708.
				C.CA.setAngle( nativePtr, (float)value.InRadians() );
			}
		}

		/// <summary>
		/// The range of speeds that any particle emitted can take.
		/// </summary>
		/// <remarks>
		/// This can either be a constant, as per the DirectX implementation, or it can
		/// take the form of a range, either as a max/min speed, or in the case of the 
		/// particle system implementation, a random speed has this maximum and minimum
		/// value.
		///</remarks>
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0, 10 )]
		[DefaultValue( typeof( Range ), "1 1" )]
		[Description( "The maximum angle which the initial particle direction can deviate from the emitters base direction." )]
		public unsafe Range ParticleVelocity
		{
			get
			{
				if( nativePtr == null )
					return Range.Zero;
				Range retVal;
				// Filled through an out parameter rather than returned, the same way as
				// TimeToLive, Duration and RepeatDelay.
				C.CA.getParticleVelocity( nativePtr, out retVal );
				return retVal;
			}
			set
			{
				C.CA.setParticleVelocity( nativePtr, ref value );
			}
		}

		/// <summary>
		/// The rate at which the emitter create particles in emission mode.
		/// </summary>
		[Editor(typeof(SingleValueEditor),typeof(UITypeEditor))]
		[DefaultValue( 10.0f )]
		[EditorLimitsRange( 1, 100 )]
		[Description( "The emission rate for this emitter." )]
		public unsafe float EmissionRate
		{
			get
			{
				if( nativePtr == null )
					return 0;
				return C.CA.getEmissionRate( nativePtr );
			}
			set
			{
				C.CA.setEmissionRate( nativePtr, value );
			}
		}

		/// <summary>
		/// The time to live for particles which this emitter emits.
		/// </summary>
		/// <remarks>
		/// Again, as per DirectX, this supports both constant-value and range
		/// based implementations, with the latter being the random selection
		/// of a value within the range for each particle emitted.
		/// </remarks>
		[Description( "The lifetime of all particles emitted." )]
		[EditorLimitsRange( 0, 50 )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[DefaultValue( typeof( Range ), "5 5" )]
		public unsafe Range TimeToLive
		{
			get
			{
				if( nativePtr == null )
					return Range.Zero;
				Range retVal;
				C.CA.getTimeToLive( nativePtr, out retVal );
				return retVal;
			}
			set
			{
				C.CA.setTimeToLive( nativePtr, ref value );
			}
		}

		/// <summary>
		/// This controls all particle color.
		/// </summary>
		/// <remarks>
		/// This value can be a constant (adjusted per particle via affectors) or a range.
		/// </remarks>
		[Description( "The initial color of particles emitted." )]
		[DefaultValue( typeof( ColorValueRange ), "255 255 255; 255 255 255" )]
		public unsafe ColorValueRange Color
		{
			get
			{
				if( nativePtr == null )
					return ColorValueRange.Zero;
				// Read as separate minimum and maximum colors, then rebuilt into one range.
				ColorValue min, max;
				C.CA.getColourRange( nativePtr, out min, out max );
				return new ColorValueRange( min, max );
			}
			set
			{
				// Copied into locals because the call takes them by ref, and a property of value
				// cannot be passed by ref.
				ColorValue min = value.Minimum;
				ColorValue max = value.Maximum;
				C.CA.setColourRange( nativePtr, ref min, ref max );
			}
		}

		/// <summary>
		/// The duration of the emitter, or how long it emits for.
		/// </summary>
		/// <remarks>
		/// After emitting for this duration, an emitter will stop
		/// (and if <see cref="RepeatDelay"/> is non-zero, it will start 
		/// again after that time has elapsed). May be zero meaning it has
		/// no fixed duration and will emit forever.
		/// </remarks>
		[Description( "The duration of the emitter." )]
		[DefaultValue( typeof( Range ), "0 0" )]
		[EditorLimitsRange( 0, 10 )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		public unsafe Range Duration
		{
			get
			{
				if( nativePtr == null )
					return Range.Zero;
				Range retVal;
				C.CA.getDuration( nativePtr, out retVal );
				return retVal;
			}
			set
			{
				C.CA.setDuration( nativePtr, ref value );
			}
		}

		/// <summary>
		/// The time between cycles, or after an emitter has stopped,
		/// how long until it starts again (if ever).
		/// </summary>
		/// <remarks>
		/// May be zero meaning no repeat.
		/// </remarks>
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0, 10 )]
		[DefaultValue( typeof( Range ), "0 0" )]
		[Description( "The duration of the emitter from when it is created or re-enabled." )]
		public unsafe Range RepeatDelay
		{
			get
			{
				if( nativePtr == null )
					return Range.Zero;
				Range retVal;
				C.CA.getRepeatDelay( nativePtr, out retVal );
				return retVal;
			}
			set
			{
				C.CA.setRepeatDelay( nativePtr, ref value );
			}
		}

		public override unsafe string ToString()
		{
			if( nativePtr == null )
				return "(Not initialized)";
			// Shows the translated form of the value from C.CA.getType as the emitter's display
			// text.
			return Engine.SupportClasses.Translate.ToString( C.CA.getType( nativePtr ) );
		}

		/// <summary>
		/// Tells whether this emitter is always emitted or it has a repetition delay.
		/// </summary>
		/// <returns><b>true</b> unless the emitter has a fixed duration without a repeat delay.</returns>
		public bool IsAlwaysEmitted()
		{
			// Only a nonzero Duration paired with a zero RepeatDelay counts as not always emitted.
			// Duration 2..3 with RepeatDelay 0..0 gives false. Duration 0..0 gives true whatever
			// the delay, and so does Duration 2..3 with RepeatDelay 1..1.
			if( Duration != new Range( 0, 0 ) && RepeatDelay == new Range( 0, 0 ) )
				return false;
			return true;
		}

		/// <summary>
		/// Hidden from the property grid; reads 0 while the pointer is null.
		/// </summary>
		[Browsable( false )]
		public unsafe float RepeatDelayRemain
		{
			get
			{
				if( nativePtr == null )
					return 0;
				return C.CA.getRepeatDelayRemain( nativePtr );
			}
		}
	}

	/// <summary>
	/// Base class defining particle affectors.
	/// </summary>
	/// <remarks>
	/// Particle affectors modify particles as they are emitted. 
	/// They can alter any property of a particle, including position, direction and
	/// colour. They are also time-relative, in that they work as easing functions
	/// for changes over the lifetime of a particle.
	/// </remarks>
	/// <seealso cref="Engine.Renderer.ParticleSystem"/>
	/// <seealso cref="Engine.Renderer.ParticleEmitter"/>
	/// <seealso cref="Engine.Renderer.LinearForceAffector"/>
	/// <seealso cref="Engine.Renderer.ColorFaderAffector"/>
	/// <seealso cref="Engine.Renderer.Colour2FaderAffector"/>
	/// <seealso cref="Engine.Renderer.ScaleAffector"/>
	/// <seealso cref="Engine.Renderer.RotationAffector"/>
	/// <seealso cref="Engine.Renderer.TextureRotatorAffector"/>
	public abstract class ParticleAffector
	{
		/// <summary>
		/// The owning system passed to the constructor; the code here only stores it.
		/// </summary>
		internal ParticleSystem parentSystem;
		internal unsafe b.bI* nativePtr;

		internal unsafe ParticleAffector( ParticleSystem parent, IntPtr ptr )
		{
			parentSystem = parent;
			// The same unchecked cast as for emitters, so a zero IntPtr leaves the field null and
			// ToString returns its placeholder.
			nativePtr = (b.bI*)ptr.ToPointer();
		}

		/// <summary>
		/// Hidden from both the property grid and code completion; reading always gives false and
		/// writing does nothing.
		/// </summary>
		[Browsable( false )]
		[EditorBrowsable( EditorBrowsableState.Never )]
		public bool _CollectionEditorBugFix
		{
			get { return false; }
			set { }
		}

		public override unsafe string ToString()
		{
			if( nativePtr == null )
				return "(Not initialized)";
			// Shows the translated form of the value from b.bI.getType as the affector's display
			// text.
			return Engine.SupportClasses.Translate.ToString( b.bI.getType( nativePtr ) );
		}
	}
}
