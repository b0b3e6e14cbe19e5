/*
 * Presents a particle rotation affector's speed and angle ranges to the editor in degrees, while
 * the native affector holds them in radians. Each getter reads the native start and end values and
 * converts them to degrees. Each setter converts the range minimum and maximum to radians and
 * writes them with two separate native calls.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing.Design;

using Engine.MathEx;

using Interop;
#endregion Using directives

namespace Engine.Renderer
{
	public class RotationAffector : ParticleAffector
	{
		private unsafe RotationAffectorNative* realObject;

		internal unsafe RotationAffector( ParticleSystem particleSystem, IntPtr realObject )
			: base( particleSystem, realObject )
		{
			this.realObject = (RotationAffectorNative*)RotationAffectorNative.castFromParticleAffector( realObject.ToPointer() );
		}

		[Description( "The rotation speed of particles to be emitted." )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( -1000.0f, 1000.0f )]
		[DefaultValue( typeof( Range ), "0 0" )]
		public unsafe Range RotationSpeed
		{
			get
			{
				float start = RotationAffectorNative.getRotationSpeedRangeStart( realObject );
				float end = RotationAffectorNative.getRotationSpeedRangeEnd( realObject );
				// For example, a native start of about 3.14159 comes back as 180 degrees. The
				// double result is narrowed to float for Range.
				return new Range( (float)new Radian( start ).InDegrees(), (float)new Radian( end ).InDegrees() );
			}
			set
			{
				// For example, a Range with Minimum 90 and Maximum 180 sends about 1.5708 and
				// 3.1416 radians as the start and end.
				RotationAffectorNative.setRotationSpeedRangeStart( realObject, (float)new Degree( value.Minimum ).InRadians() );
				RotationAffectorNative.setRotationSpeedRangeEnd( realObject, (float)new Degree( value.Maximum ).InRadians() );
			}
		}

		[Description( "The rotation angle of particles to be emitted." )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( -1000.0f, 1000.0f )]
		[DefaultValue( typeof( Range ), "0 0" )]
		public unsafe Range Rotation
		{
			get
			{
				float start = RotationAffectorNative.getRotationRangeStart( realObject );
				float end = RotationAffectorNative.getRotationRangeEnd( realObject );
				return new Range( (float)new Radian( start ).InDegrees(), (float)new Radian( end ).InDegrees() );
			}
			set
			{
				RotationAffectorNative.setRotationRangeStart( realObject, (float)new Degree( value.Minimum ).InRadians() );
				RotationAffectorNative.setRotationRangeEnd( realObject, (float)new Degree( value.Maximum ).InRadians() );
			}
		}
	}
}
