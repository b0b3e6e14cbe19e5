/*
 * Wraps a native vertex animation track and creates or fetches its keyframes, wrapping each native
 * keyframe in a new C# object on every call.
 */
#region Using directives
using Engine.MathEx;
#endregion

namespace Engine.Renderer
{
	public sealed class VertexAnimationTrack : AnimationTrack
	{
		unsafe RenderSystemNative.VertexAnimationTrack* nativeObject;

		//

		internal unsafe VertexAnimationTrack( Animation parent, RenderSystemNative.VertexAnimationTrack* nativeObject )
			: base( parent, ( RenderSystemNative.AnimationTrack* )RenderSystemNative.VertexAnimationTrack.castToAnimationTrack( nativeObject ) )
		{
			// Keeps the typed pointer for the vertex-track calls, while the base class gets it
			// cast to AnimationTrack.
			this.nativeObject = nativeObject;
		}

		public unsafe VertexAnimationType AnimationType
		{
			get { return RenderSystemNative.VertexAnimationTrack.getAnimationType( nativeObject ); }
		}

		public unsafe VertexPoseKeyFrame CreateVertexPoseKeyFrame( float timePosition )
		{
			RenderSystemNative.VertexPoseKeyFrame* ptr = RenderSystemNative.VertexAnimationTrack.createVertexPoseKeyFrame( nativeObject, timePosition );
			// No cache is kept, so two calls that reach the same native keyframe give two distinct
			// wrappers.
			return new VertexPoseKeyFrame( ptr );
		}

		public unsafe VertexMorphKeyFrame CreateVertexMorphKeyFrame( float timePosition )
		{
			RenderSystemNative.VertexMorphKeyFrame* ptr = RenderSystemNative.VertexAnimationTrack.createVertexMorphKeyFrame( nativeObject, timePosition );
			return new VertexMorphKeyFrame( ptr );
		}

		public unsafe VertexMorphKeyFrame GetKeyFrame( int index )
		{
			// The index is cast to ushort before the native lookup, so 65536 becomes 0 and -1
			// becomes 65535.
			RenderSystemNative.VertexMorphKeyFrame* ptr = RenderSystemNative.VertexAnimationTrack.getKeyFrame( nativeObject, ( ushort )index );
			return new VertexMorphKeyFrame( ptr );
		}
	}
}
