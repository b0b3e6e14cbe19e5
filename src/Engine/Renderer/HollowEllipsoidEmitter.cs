/*
 * Adds an inner size to the ellipsoid emitter: the clear space inside it from which no particles
 * are emitted. The base class gets the generic emitter pointer. The constructor casts that same
 * pointer to the hollow-ellipsoid type with castFromParticleEmitter, and InnerSize reads and
 * writes through the result.
 */
using System;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// A case where the emitter emits around the edge of a hollow ellipsoid.
	/// </summary>
	public class HollowEllipsoidEmitter : EllipsoidEmitter
	{
		internal unsafe OgreInterop2.HollowEllipsoidEmitterNative* NativeEmitter;

		internal unsafe HollowEllipsoidEmitter( ParticleSystem system, IntPtr ptr )
			: base( system, ptr )
		{
			NativeEmitter = (OgreInterop2.HollowEllipsoidEmitterNative*)OgreInterop2.HollowEllipsoidEmitterNative.castFromParticleEmitter( ptr.ToPointer() );
		}

		/// <summary>
		/// The size of the clear space inside the area from where no particles are emitted.
		/// </summary>
		[Description( "The size of the clear space inside the area from where no particles are emitted." )]
		[DefaultValue( typeof( Vec3 ), ".5 .5 .5" )]
		public unsafe Vec3 InnerSize
		{
			get
			{
				Vec3 result;
				OgreInterop2.HollowEllipsoidEmitterNative.getInnerSize( NativeEmitter, out result );
				return result;
			}
			set { OgreInterop2.HollowEllipsoidEmitterNative.setInnerSize( NativeEmitter, ref value ); }
		}
	}
}
