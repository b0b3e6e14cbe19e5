/*
 * Exposes a native deflector-plane particle affector to the property grid. Each property forwards
 * directly to the native object through a pointer cast once in the constructor, so the values are
 * held only on the native side.
 */
using System;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;
using System.Drawing.Design;
using NativeExtraBindings = Interop;

namespace Engine.Renderer
{
	public class DeflectorPlaneAffector : ParticleAffector
	{
		internal unsafe DeflectorPlaneAffector( ParticleSystem owner, IntPtr ptr )
			: base( owner, ptr )
		{
			// The base affector pointer is converted to the deflector-specific native type, and
			// every property accessor uses this field.
			field = (NativeExtraBindings.DeflectorPlaneAffectorNative*)NativeExtraBindings.DeflectorPlaneAffectorNative.castFromParticleAffector( ptr.ToPointer() );
		}

		unsafe NativeExtraBindings.DeflectorPlaneAffectorNative* field;

		[Description( "The plane point of the deflector plane." )]
		[DefaultValue( typeof( Vec3 ), "0 0 0" )]
		public unsafe Vec3 PlanePoint
		{
			get
			{
				Vec3 v;
				// The native getter fills v through out, while the setters pass the value by ref.
				NativeExtraBindings.DeflectorPlaneAffectorNative.getPlanePoint(field, out v);
				return v;
			}
			set { NativeExtraBindings.DeflectorPlaneAffectorNative.setPlanePoint(field, ref value); }
		}

		[Description( "The plane normal of the deflector plane." )]
		[DefaultValue( typeof( Vec3 ), "0 0 1" )]
		public unsafe Vec3 PlaneNormal
		{
			get
			{
				Vec3 v;
				NativeExtraBindings.DeflectorPlaneAffectorNative.getPlaneNormal(field, out v);
				return v;
			}
			set { NativeExtraBindings.DeflectorPlaneAffectorNative.setPlaneNormal(field, ref value); }
		}

		[Description( "The bounce value of the deflection." )]
		[DefaultValue( 1f )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		[EditorLimitsRange( 0.1f, 5.0f )]
		public unsafe float Bounce
		{
			get { return NativeExtraBindings.DeflectorPlaneAffectorNative.getBounce(field); }
			set { NativeExtraBindings.DeflectorPlaneAffectorNative.setBounce(field, value); }
		}
	}
}
