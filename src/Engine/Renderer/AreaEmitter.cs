/*
 * Wraps a native area emitter so that the size of the region particles come from can be read and
 * set from managed code. The constructor casts the generic emitter pointer to the area-emitter
 * view once, and both accessors of Size go through that pointer.
 */
#region Using directives

using System;
using System.ComponentModel;
using System.Drawing.Design;
using Engine.MathEx;
using OgreInterop2;

#endregion

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a particle emitter which emits particles from a region of space.
	/// </summary>
	public class AreaEmitter : ParticleEmitter
	{
		unsafe AreaEmitterNative* ceAreaEmitter;

		internal unsafe AreaEmitter( ParticleSystem particleSystem, IntPtr nativePtr )
			: base( particleSystem, nativePtr )
		{
			// The cast result is kept so Size never has to recast the base pointer.
			ceAreaEmitter = (AreaEmitterNative*)AreaEmitterNative.castFromParticleEmitter(
				(void*)nativePtr );
		}

		/////////////////////////////////////////

		[Description( "The size of the area from which particles are emitted." )]
		[DefaultValue( typeof( Vec3 ), "1 1 1" )]
		public unsafe Vec3 Size
		{
			get
			{
				Vec3 v; AreaEmitterNative.getSize( (void*)ceAreaEmitter, out v );
				return v;
			}
			set
			{
				AreaEmitterNative.setSize( (void*)ceAreaEmitter, ref value );
			}
		}
	}
}
