namespace Engine.Renderer
{
	using System;
	using System.ComponentModel;
	using Engine.MathEx;
	using Engine.Utils;
	using System.Drawing.Design;
	using NativeExtraBindings = Interop;

	///<summary>
	///Allows alteration of emitted directions in the same manner as would be achieved by a 
	///Jet emitter
	///</summary>
    public class DirectionRandomiserAffector: ParticleAffector
	{
		internal unsafe DirectionRandomiserAffector( ParticleSystem owner, IntPtr ptr )
			: base( owner, ptr )
		{
			field = (NativeExtraBindings.DirectionRandomiserAffectorNative*)NativeExtraBindings.DirectionRandomiserAffectorNative.castFromParticleAffector(ptr.ToPointer());
		}

		unsafe NativeExtraBindings.DirectionRandomiserAffectorNative* field;

		///<summary>
		///The randomness to apply to the particles in a system (a particular particle
		///may or may not have it's direction randomised based on the Scope). Defaults to 1.0.
		///</summary>
		[Description("The randomness to apply to the particles in a system.")]
		[DefaultValue(1f)]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRangeAttribute( 0.1f, 10.0f )]
		public unsafe float Randomness
		{
			get { return NativeExtraBindings.DirectionRandomiserAffectorNative.getRandomness(field); }
			set { NativeExtraBindings.DirectionRandomiserAffectorNative.setRandomness(field, value); }
		}


		///<summary>
		///The scope (percentage of particles which are randomised). Defaults to 1.0.
		///</summary>
		[Description("The scope (percentage of particles which are randomised).")]
		[DefaultValue(1f)]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRangeAttribute( 0.1f, 10.0f )]
		public unsafe float Scope
		{
			get { return NativeExtraBindings.DirectionRandomiserAffectorNative.getScope(field); }
			set { NativeExtraBindings.DirectionRandomiserAffectorNative.setScope(field, value); }
		}


		///<summary>
		///Should the original speed of the particle be used when randomised.
		///</summary>
		[Description("Flag which detemines whether particle speed is changed.")]
		[DefaultValue(false)]
		public unsafe bool KeepVelocity
		{
			get { return NativeExtraBindings.DirectionRandomiserAffectorNative.getKeepVelocity(field); }
			set { NativeExtraBindings.DirectionRandomiserAffectorNative.setKeepVelocity(field, value); }
		}
	}
}
