/*
 * Wraps a native vertex animation track. The constructor hands the base class the same track cast
 * to its general track form, and each member forwards to the native track and wraps any returned
 * key frame pointer in a new managed object.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;


namespace Engine.Renderer
{
	public sealed class VertexAnimationTrack : AnimationTrack
	{
		unsafe VertexAnimationTrackNative* animTrack;
	
		internal unsafe VertexAnimationTrack( Animation parent, VertexAnimationTrackNative* animTrack ) 
			: base( parent, (AnimationTrackNative*)VertexAnimationTrackNative.castToAnimationTrack( animTrack ) )
		{
			this.animTrack = animTrack;
		}

		public unsafe VertexAnimationType AnimationType
		{
			get { return VertexAnimationTrackNative.getAnimationType( animTrack ); }
		}

		public unsafe VertexPoseKeyFrame CreateVertexPoseKeyFrame( float timePosition )
		{
			var ret = (VertexPoseKeyFrameNative*)VertexAnimationTrackNative.createVertexPoseKeyFrame( animTrack, timePosition );
			return new VertexPoseKeyFrame( ret );
		}

		public unsafe VertexMorphKeyFrame CreateVertexMorphKeyFrame( float timePosition )
		{
			var ret = (VertexMorphKeyFrameNative*)VertexAnimationTrackNative.createVertexMorphKeyFrame( animTrack, timePosition );
			return new VertexMorphKeyFrame( ret );
		}

		/// <summary>
		/// The index is narrowed to ushort, so it must lie in 0–65535, and the result is always
		/// wrapped as a morph key frame.
		/// </summary>
		public unsafe VertexMorphKeyFrame GetKeyFrame( int index )
		{
			var ret = (VertexMorphKeyFrameNative*)VertexAnimationTrackNative.getKeyFrame( animTrack, (ushort)index );
			return new VertexMorphKeyFrame( ret );
		}

	}
}
