using System;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// A particle affector which applies a linear force vector to the direciton of moving particles.
	/// </summary>
	public class LinearForceAffector : ParticleAffector
	{
		unsafe Interop.LinearForceAffectorNative* nativePtr;

		/// <summary>
		/// Defines how the force is applied to particles.
		/// </summary>
		public enum ForceApplicationType
		{
			/// <summary>
			/// The force vector is recalculated every frame for every particle on the assumption it could be
			/// different every frame.
			/// </summary>
			Average = 0,
			/// <summary>
			/// The force vector is not recalculated each frame, just added to the particle's direction.
			/// This is less computationally intensive. This is the default.
			/// </summary>
			Add
		};

		/// <summary>
		/// Internal constructor.
		/// </summary>
		internal unsafe LinearForceAffector( ParticleSystem system, IntPtr pointerPtr )
			: base( system, pointerPtr )
		{
			nativePtr = (Interop.LinearForceAffectorNative*)Interop.LinearForceAffectorNative.castFromParticleAffector( pointerPtr.ToPointer() );
		}

		/// <summary>
		/// Description of this affector for UI purpose.
		/// </summary>
		[Description( "Choice of how to apply the force vector to particles." )]
		[DefaultValue( ForceApplicationType.Add )]
		unsafe public ForceApplicationType ForceApplication
		{
			get { return Interop.LinearForceAffectorNative.getForceApplication( nativePtr ); }
			set { Interop.LinearForceAffectorNative.setForceApplication( nativePtr, value ); }
		}

		/// <summary>
		/// Description of this affector for UI purpose.
		/// </summary>
		[Description( "The force vector to apply to the particles in a system." )]
		[DefaultValue( typeof( Vec3 ), "0 0 -1" )]
		unsafe public Vec3 ForceVector
		{
			get { Vec3 tempValue; Interop.LinearForceAffectorNative.getForceVector( nativePtr, out tempValue ); return tempValue; }
			set { Interop.LinearForceAffectorNative.setForceVector( nativePtr, ref value ); }
		}
	}
}
