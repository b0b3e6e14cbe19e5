/*
 * Exposes the rotation and rotation-speed ranges of a native particle rotation affector as
 * degree-based Range properties for the property grid. The constructor passes the raw affector
 * pointer to the ParticleAffector base and keeps a rotation-specific pointer cast from it. Every
 * getter and setter goes through that pointer and converts between the native radians and the
 * editor's degrees.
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
	/// Class representing a ParticleAffector which spins the particle.
	/// </summary>
	public class RotationAffector : ParticleAffector
	{
		/// <summary>
		/// Kept apart from the base pointer; when it is null, both getters return Range.Zero.
		/// </summary>
		unsafe Ogre.RotationAffector* rotationNativePointer;

		internal unsafe RotationAffector( ParticleSystem system, IntPtr nativePointer )
			: base( system, nativePointer )
		{
			rotationNativePointer = (Ogre.RotationAffector*)Ogre.RotationAffector.castFromParticleAffector( nativePointer.ToPointer() );
		}

		/// <summary>
		/// Gets or sets the rotation speed range of particles to be emitted.
		/// </summary>
		[DefaultValue( typeof( Range ), "0 0" )]
		[EditorLimitsRange( -1000, 1000 )]
		[Description( "The rotation speed of particles to be emitted." )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		public unsafe Range RotationSpeed
		{
			get
			{
				if( rotationNativePointer == null )
					return Range.Zero;
				float a = Ogre.RotationAffector.getRotationSpeedRangeStart( rotationNativePointer );
				float b = Ogre.RotationAffector.getRotationSpeedRangeEnd( rotationNativePointer );
				// Native values are radians, so a stored start of about 3.1416 reads back as about
				// 180 degrees.
				return new Range( (float)new Radian( a ).InDegrees(), (float)new Radian( b ).InDegrees() );
			}
			set
			{
				// Minimum and Maximum map to the native range start and end, so setting Range(0,
				// 90) stores 0 and about 1.5708 radians.
				Ogre.RotationAffector.setRotationSpeedRangeStart( rotationNativePointer, (float)new Degree( value.Minimum ).InRadians() );
				Ogre.RotationAffector.setRotationSpeedRangeEnd( rotationNativePointer, (float)new Degree( value.Maximum ).InRadians() );
			}
		}

		/// <summary>
		/// Gets or sets the rotation angle of particles to be emitted.
		/// </summary>
		[EditorLimitsRange( -1000, 1000 )]
		[DefaultValue( typeof( Range ), "0 0" )]
		[Description( "The rotation angle of particles to be emitted." )]
		[Editor( typeof( RangeValueEditor ), typeof( UITypeEditor ) )]
		public unsafe Range Rotation
		{
			get
			{
				if( rotationNativePointer == null )
					return Range.Zero;
				float a = Ogre.RotationAffector.getRotationRangeStart( rotationNativePointer );
				float b = Ogre.RotationAffector.getRotationRangeEnd( rotationNativePointer );
				// Same radian-to-degree conversion as RotationSpeed, applied here to the angle
				// range.
				return new Range( (float)new Radian( a ).InDegrees(), (float)new Radian( b ).InDegrees() );
			}
			set
			{
				Ogre.RotationAffector.setRotationRangeStart( rotationNativePointer, (float)new Degree( value.Minimum ).InRadians() );
				Ogre.RotationAffector.setRotationRangeEnd( rotationNativePointer, (float)new Degree( value.Maximum ).InRadians() );
			}
		}
	}
}
