/*
 * Exposes a native direction-randomiser particle affector to the property grid. The constructor
 * casts the native affector handle once, and each property then reads or writes that native object
 * directly, so no value is stored on the managed side. While no native pointer is held, getters
 * return 0 or false.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents particle affector which adjusts the particle velocity vector by a (uniformly distributed) random amount.
	/// </summary>
	public class DirectionRandomiserAffector : ParticleAffector
	{
		unsafe NativeDirectionRandomiserAffector* affector;

		unsafe internal DirectionRandomiserAffector( ParticleSystem parent, IntPtr obj )
			: base( parent, obj )
		{
			unsafe
			{
				// The base-class handle is cast to the randomiser type, and the pointer is kept
				// for the wrapper's lifetime.
				affector = (NativeDirectionRandomiserAffector*)(NativeDirectionRandomiserAffector.castFromParticleAffector( obj.ToPointer() ));
			}
		}

		/// <summary>
		/// Defines the degree of randomness to be added to the movement direction of each particle.
		/// </summary>
		[EditorLimitsRange( 0.1f, 10f )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[DefaultValue( 1f )]
		[Description( "The randomness to apply to the particles in a system." )]
		unsafe public float Randomness
		{
			// The 0.1 to 10 editor range does not constrain the setter; any float reaches the
			// native object.
			get
			{
				if( affector == null )
					return 0;
				return NativeDirectionRandomiserAffector.getRandomness( affector );
			}
			set
			{
				NativeDirectionRandomiserAffector.setRandomness( affector, value );
			}
		}

		/// <summary>
		/// Defines a constraint on how many particles are influenced by this affector.
		/// </summary>
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[Description( "The scope (percentage of particles which are randomised)." )]
		[DefaultValue( 1f )]
		[EditorLimitsRange( 0.1f, 10f )]
		unsafe public float Scope
		{
			get
			{
				if( affector == null )
					return 0;
				return NativeDirectionRandomiserAffector.getScope( affector );
			}
			set
			{
				NativeDirectionRandomiserAffector.setScope( affector, value );
			}
		}

		/// <summary>
		/// Flag which detemines whether particle speed is changed.
		/// </summary>
		[Description( "Flag which detemines whether particle speed is changed." )]
		[DefaultValue( false )]
		unsafe public bool KeepVelocity
		{
			// Returns false, the declared default, when no native affector is attached.
			get
			{
				if( affector == null )
					return false;
				return NativeDirectionRandomiserAffector.getKeepVelocity( affector );
			}
			set
			{
				NativeDirectionRandomiserAffector.setKeepVelocity( affector, value );
			}
		}
	}
}
