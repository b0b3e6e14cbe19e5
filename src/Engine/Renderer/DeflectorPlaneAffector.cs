/*
 * Exposes a native plane-deflector particle affector to the property grid. The constructor casts
 * the native affector handle once, and each property then reads or writes that native object
 * directly, so nothing is cached on the managed side. Getters return zero values while no native
 * pointer is held.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a simple affector which adjusts the direction of particles when they hit a plane, so they appear to bounce off it.
	/// </summary>
	public class DeflectorPlaneAffector : ParticleAffector
	{
		unsafe NativeDeflectorPlaneAffector* affector;

		unsafe internal DeflectorPlaneAffector( ParticleSystem parent, IntPtr obj )
			: base( parent, obj )
		{
			unsafe
			{
				// The base-class handle is cast to the deflector type, and the pointer is kept for
				// the wrapper's lifetime.
				affector = (NativeDeflectorPlaneAffector*)(NativeDeflectorPlaneAffector.castFromParticleAffector( obj.ToPointer() ));
			}
		}

		/// <summary>
		/// Defines a point on the plane.
		/// </summary>
		[Description( "The plane point of the deflector plane." )]
		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		unsafe public Vec3 PlanePoint
		{
			get
			{
				if( affector == null )
					return Vec3.Zero;
				Vec3 result;
				NativeDeflectorPlaneAffector.getPlanePoint( affector, out result );
				return result;
			}
			set
			{
				NativeDeflectorPlaneAffector.setPlanePoint( affector, ref value );
			}
		}

		/// <summary>
		/// Defines the normal for the plane.
		/// </summary>
		[DefaultValue( typeof( Vec3 ), "0 0 1" )]
		[Description( "The plane normal of the deflector plane." )]
		unsafe public Vec3 PlaneNormal
		{
			get
			{
				if( affector == null )
					return Vec3.Zero;
				Vec3 result;
				NativeDeflectorPlaneAffector.getPlaneNormal( affector, out result );
				return result;
			}
			set
			{
				NativeDeflectorPlaneAffector.setPlaneNormal( affector, ref value );
			}
		}

		/// <summary>
		/// Determines how much bounce is applied when the particle hits the plane.
		/// </summary>
		[DefaultValue( 1f )]
		[Description( "The bounce value of the deflection." )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.1f, 5f )]
		unsafe public float Bounce
		{
			// The 0.1 to 5 range limits only the editor control; the setter passes any value
			// straight to the native affector.
			get
			{
				if( affector == null )
					return 0;
				return NativeDeflectorPlaneAffector.getBounce( affector );
			}
			set
			{
				NativeDeflectorPlaneAffector.setBounce( affector, value );
			}
		}
	}
}
