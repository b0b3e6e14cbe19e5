/*
 * Exposes the inner clear size of a ring-shaped particle emitter as an editable Vec2 property. The
 * constructor hands the emitter pointer to the base class and also keeps a typed native pointer,
 * and InnerSize reads and writes through that pointer.
 */
#region Using directives

using System;
using ComponentModel = System.ComponentModel;
using Design = System.Drawing.Design;

using Engine.MathEx;

using OgreInterop2;
#endregion Using directives

namespace Engine.Renderer
{
	public class RingEmitter : AreaEmitter
	{
		internal unsafe RingEmitterNative* NativeEmitter;

		internal unsafe RingEmitter( ParticleSystem particleSystem, IntPtr realObject )
			: base( particleSystem, realObject )
		{
			// The pointer is cast once here so each property access can call the typed native
			// functions without recasting.
			this.NativeEmitter = (RingEmitterNative*)RingEmitterNative.castFromParticleEmitter( realObject.ToPointer() );
		}

		[ComponentModel.Description( "The size of the clear space inside the area from where no particles are emitted." )]
		[ComponentModel.Editor( typeof( Vec2ValueEditor ), typeof( Design.UITypeEditor ) )]
		[ComponentModel.DefaultValue( typeof( Vec2 ), ".5 .5" )]
		[EditorLimitsRange( 0f, 1f )]
		public unsafe Vec2 InnerSize
		{
			get
			{
				Vec2 innerSize;
				RingEmitterNative.getInnerSize( NativeEmitter, out innerSize );
				return innerSize;
			}
			set
			{
				// The value goes to the native emitter as given; nothing here clamps it to the 0
				// to 1 editor range.
				RingEmitterNative.setInnerSize( NativeEmitter, ref value );
			}
		}
	}
}
