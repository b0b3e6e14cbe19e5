/*
 * Wraps a native pose keyframe and forwards pose references, each a pose index with an influence
 * weight, to it. The base KeyFrame is built from the same object cast to the keyframe type, while
 * this class keeps its own pointer for the pose calls.
 */
namespace Engine.Renderer
{
	public sealed class VertexPoseKeyFrame : KeyFrame
	{
		unsafe b.bO* __native;

		internal unsafe VertexPoseKeyFrame( b.bO* __native )
			: base( ( b.bN* )b.bO.castToKeyFrame( ( void* )__native ) )
		{
			this.__native = __native;
		}

		public unsafe void AddPoseReference( int poseIndex, float influence )
		{
			b.bO.addPoseReference( ( void* )__native, poseIndex, influence );
		}

		public unsafe void UpdatePoseReference( int poseIndex, float influence )
		{
			b.bO.updatePoseReference( ( void* )__native, poseIndex, influence );
		}

		public unsafe void RemovePoseReference( int poseIndex )
		{
			b.bO.removePoseReference( ( void* )__native, poseIndex );
		}

		public unsafe void RemoveAllPoseReferences()
		{
			b.bO.removeAllPoseReferences( ( void* )__native );
		}
	}
}
