/*
 * Wraps a native particle scale affector so its per-second scale adjustment can be edited as a
 * float. The constructor casts the base affector pointer to the scale type, and Adjust reads and
 * writes that native value directly with no unit conversion.
 */
#region Using directives

using System;
using ComponentModel = System.ComponentModel;
using Design = System.Drawing.Design;

using Engine.MathEx;

using Interop;
#endregion Using directives

namespace Engine.Renderer
{

	/// <summary>
	/// Specialised affector class for scaling particles over their lifetime.
	/// </summary>
	public class ScaleAffector : ParticleAffector
	{
		private unsafe ScaleAffectorNative* realObject;

		internal unsafe ScaleAffector( ParticleSystem particleSystem, IntPtr realObject )
			: base( particleSystem, realObject )
		{
			// Stored in its own field so Adjust can call the typed native functions.
			this.realObject = (ScaleAffectorNative*)ScaleAffectorNative.castFromParticleAffector( realObject.ToPointer() );
		}

		[ComponentModel.Description( "The scale adjustment to be made per second to particles." )]
		[ComponentModel.DefaultValue( 0.0f )]
		[ComponentModel.Editor( typeof( SingleValueEditor ), typeof( Design.UITypeEditor ) )]
		[EditorLimitsRange( 0.0f, 10.0f )]
		public unsafe float Adjust
		{
			get
			{
				return ScaleAffectorNative.getAdjust( realObject );
			}
			set
			{
				ScaleAffectorNative.setAdjust( realObject, value );
			}
		}
	}
}
