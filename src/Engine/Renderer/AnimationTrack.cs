/*
 * Base wrapper for one native animation track. It stores the owning Animation and the native track
 * pointer, and forwards handle lookup, key-frame counting and optimization to native functions.
 */
using System;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Defines a track.
	/// </summary>
	public abstract class AnimationTrack
	{
		IntPtr nativePointer;

		Animation parentAnimation;

		internal unsafe AnimationTrack( Animation parentAnimation, Ogre.NativeAnimationTrack* nativePointer )
		{
			this.parentAnimation = parentAnimation;
			this.nativePointer = new IntPtr( nativePointer );
		}

		/// <summary>
		/// Gets a parent animation.
		/// </summary>
		public Animation Parent
		{
			get { return parentAnimation; }
		}

		public unsafe int Handle
		{
			// Read from native code on each access; Animation uses this value as the dictionary
			// key when enumerating existing tracks.
			get { return Ogre.NativeAnimationTrack.getHandle( (Ogre.NativeAnimationTrack*)nativePointer.ToPointer() ); }
		}

		public unsafe void Optimize()
		{
			Ogre.NativeAnimationTrack.optimise( (Ogre.NativeAnimationTrack*)nativePointer.ToPointer() );
		}

		/// <summary>
		/// Returns the number of key frames.
		/// </summary>
		/// <returns>The number of key frames.</returns>
		public unsafe int GetKeyFramesCount()
		{
			return Ogre.NativeAnimationTrack.getNumKeyFrames( (Ogre.NativeAnimationTrack*)nativePointer.ToPointer() );
		}
	}
}
