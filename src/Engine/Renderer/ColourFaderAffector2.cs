/*
 * Exposes two per-second colour adjustments of a native affector, Adjust1 and Adjust2, each read
 * and written straight through the native object. The cast pointer is kept untyped and passed as
 * is to every native call.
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
	/// Particle affector class which adjusts the colour of
	/// a particle according the their lifetime.
	/// </summary>
	public class ColourFaderAffector2 : ParticleAffector
	{
		unsafe void* ceObject;

		internal unsafe ColourFaderAffector2( ParticleSystem particleSystem, IntPtr nativePtr )
			: base( particleSystem, nativePtr )
		{
			// This cast pointer is the only handle the two properties use.
			ceObject = ColourFaderAffector2Native.castFromParticleAffector( nativePtr.ToPointer() );
		}

		/////////////////////////////////////////

		[Description( "The color adjustment to be made per second to particles." )]
		[DefaultValue( typeof( Vec4 ), "0 0 0 0" )]
		public unsafe Vec4 Adjust1
		{
			get
			{
				Vec4 v; ColourFaderAffector2Native.getAdjust1( ceObject, out v );
				return v;
			}
			set
			{
				ColourFaderAffector2Native.setAdjust1( ceObject, ref value );
			}
		}

		/// <summary>
		/// Both adjustments carry the same zero default and description in the editor metadata, so
		/// only the property name tells them apart there.
		/// </summary>
		[DefaultValue( typeof( Vec4 ), "0 0 0 0" )]
		[Description( "The color adjustment to be made per second to particles." )]
		public unsafe Vec4 Adjust2
		{
			get
			{
				Vec4 v; ColourFaderAffector2Native.getAdjust2( ceObject, out v );
				return v;
			}
			set
			{
				ColourFaderAffector2Native.setAdjust2( ceObject, ref value );
			}
		}
	}
}
