/*
 * Exposes the inner clear area of a native ring-shaped particle emitter as an editable property,
 * on top of the area settings that the AreaEmitter base handles. The constructor passes the raw
 * emitter pointer to the base and keeps a ring-specific pointer cast from it, which InnerSize then
 * uses for every native read and write.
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
	/// Class defining a ring-shaped emitter of particles around a central point.
	/// </summary>
	/// <remarks>
	/// This particle emitter has the same properties as the standard AreaEmitter, 
	/// however it defines the emission area as a ring around a centre point, 
	/// in the same plane rather than a box.
	/// </remarks>
	public class RingEmitter : AreaEmitter
	{
		internal unsafe Ogre.RingEmitter* nativePointer;

		internal unsafe RingEmitter( ParticleSystem system, IntPtr nativePointer )
			: base( system, nativePointer )
		{
			this.nativePointer = (Ogre.RingEmitter*)Ogre.RingEmitter.castFromParticleEmitter( nativePointer.ToPointer() );
		}

		/// <summary>
		/// Gets or sets the size of the clear space inside the area from where no particles are emitted.
		/// </summary>
		[DefaultValue( typeof( Vec2 ), ".5 .5" )]
		[EditorLimitsRange( 0, 1 )]
		[Description( "The size of the clear space inside the area from where no particles are emitted." )]
		[Editor( typeof( Vec2ValueEditor ), typeof( UITypeEditor ) )]
		public unsafe Vec2 InnerSize
		{
			get
			{
				// Returns Vec2.Zero instead of calling native code when the cast produced no ring
				// emitter.
				if( nativePointer == null )
					return Vec2.Zero;

				Vec2 v;
				Ogre.RingEmitter.getInnerSize( nativePointer, out v );
				return v;
			}
			set { Ogre.RingEmitter.setInnerSize( nativePointer, ref value ); }
		}
	}
}
