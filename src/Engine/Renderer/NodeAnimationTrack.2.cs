using Interop;

namespace Engine.Renderer
{
	/// <summary>
	/// Represents a generic animation track which transforms bones.
	/// </summary>
	public sealed class NodeAnimationTrack : AnimationTrack
	{
		unsafe NodeAnimationTrackInterop* nativeTrack;

		unsafe internal NodeAnimationTrack( Animation parent, NodeAnimationTrackInterop* nativeObject )
			: base( parent, (AnimationTrackNative*)NodeAnimationTrackInterop.castToAnimationTrack( nativeObject ) )
		{
			nativeTrack=nativeObject;
		}

		/// <summary>
		/// Associates this track with a bone.
		/// </summary>
		/// <param name="bone">The bone to associate with the track.</param>
		public unsafe void SetAssociatedBone( Bone bone )
		{
			if( bone != null )
				NodeAnimationTrackInterop.setAssociatedNode( nativeTrack, bone.nativeBone );
			else
				NodeAnimationTrackInterop.setAssociatedNode( nativeTrack, null );
		}

		/// <summary>
		/// Creates a key frame for this animation track.
		/// </summary>
		/// <param name="timePosition">The time position of the new frame.</param>
		/// <returns>
		/// The new keyframe.
		/// </returns>
		public unsafe TransformKeyFrame CreateNodeKeyFrame( float timePosition )
		{
			TransformKeyFrameNative* node = (TransformKeyFrameNative*)NodeAnimationTrackInterop.createNodeKeyFrame( nativeTrack, timePosition );
			TransformKeyFrame frame = new TransformKeyFrame( node );
			return frame;
		}
	}
}
