/*
 * Exposes a native colour fader affector's per-second colour adjustment as an editable Vec4. The
 * constructor casts the generic affector pointer once, and Adjust reads and writes the native
 * value directly through it.
 */
#region Using directives

using System;
using System.ComponentModel;
using Engine.MathEx;
using Interop;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Adjusts particle color over their lifetime by a certain amount.
	/// </summary>
	public class ColourFaderAffector : ParticleAffector
	{
		unsafe ColourFaderAffectorNative* ceObject;

		internal unsafe ColourFaderAffector( ParticleSystem particleSystem, IntPtr nativePtr )
			: base( particleSystem, nativePtr )
		{
			ceObject = (ColourFaderAffectorNative*)ColourFaderAffectorNative.castFromParticleAffector( nativePtr.ToPointer() );
		}

		/////////////////////////////////////////

		[Description( "The color adjustment to be made per second to particles." )]
		[DefaultValue( typeof( Vec4 ), "0 0 0 0" )]
		public unsafe Vec4 Adjust
		{
			get
			{
				// The native value is copied out into a fresh managed vector, so changing the
				// result does not change the affector.
				Vec4 v; ColourFaderAffectorNative.getAdjust( (void*)ceObject, out v );
				return v;
			}
			set
			{
				ColourFaderAffectorNative.setAdjust( (void*)ceObject, ref value );
			}
		}
	}
}
