/*
 * Exposes the per-second scale adjustment of a native particle scale affector as a single editable
 * float. The constructor casts the raw affector pointer given to the base into a scale-specific
 * pointer, which Adjust then reads and writes.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;

using Engine;
using Engine.MathEx;
using Engine.FileSystem;

namespace Engine.Renderer
{
	/// <summary>
	/// Class defining the ParticleAffector for scaling the particle size over time.
	/// </summary>
	public class ScaleAffector : ParticleAffector
	{
		unsafe Ogre.ScaleAffector* scaleNativePointer;

		internal unsafe ScaleAffector( ParticleSystem system, IntPtr nativePointer )
			: base( system, nativePointer )
		{
			scaleNativePointer = (Ogre.ScaleAffector*)Ogre.ScaleAffector.castFromParticleAffector( nativePointer.ToPointer() );
		}

		/// <summary>
		/// Gets or sets the scale adjustment to be made per second to particles.
		/// </summary>
		[Description( "The scale adjustment to be made per second to particles." )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[DefaultValue( 0f )]
		[EditorLimitsRange( 0, 10 )]
		public unsafe float Adjust
		{
			// Reads as 0, the declared default, when the cast produced no scale affector.
			get { return scaleNativePointer == null ? 0 : Ogre.ScaleAffector.getAdjust( scaleNativePointer ); }
			set { Ogre.ScaleAffector.setAdjust( scaleNativePointer, value ); }
		}
	}
}
