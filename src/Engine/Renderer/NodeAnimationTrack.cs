/*
 * Wraps a native node animation track, keeping its own pointer while giving the base class the
 * same object cast to the base track type. It binds the track to a bone, or clears the binding
 * when given null, and creates key frames.
 */
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public sealed class NodeAnimationTrack : AnimationTrack
	{
		internal unsafe b.bQ* nativeObject;

		internal unsafe NodeAnimationTrack( Animation parent, b.bQ* nativeObject )
			: base( parent, (b.bP*)b.bQ.castToAnimationTrack( nativeObject ) )
		{
			this.nativeObject = nativeObject;
		}

		public unsafe void SetAssociatedBone( Bone bone )
		{
			if( bone != null )
				b.bQ.setAssociatedNode( nativeObject, bone.nativeObject );
			else
				b.bQ.setAssociatedNode( nativeObject, null );
		}

		public unsafe TransformKeyFrame CreateNodeKeyFrame( float timePosition )
		{
			// Each call wraps the returned pointer in a new TransformKeyFrame, so two calls never
			// share a managed object.
			b.bo* n = (b.bo*)b.bQ.createNodeKeyFrame( nativeObject, timePosition );
			TransformKeyFrame result = new TransformKeyFrame( n );
			return result;
		}
	}
}
