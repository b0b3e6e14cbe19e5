/*
 * Wraps a native pose key frame, handing the base class the same pointer cast to its general key
 * frame form, and forwards each pose reference call unchanged.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;


namespace Engine.Renderer
{
	public sealed class VertexPoseKeyFrame : KeyFrame
	{
		unsafe VertexPoseKeyFrameNative* keyFrame;
	
		internal unsafe VertexPoseKeyFrame( VertexPoseKeyFrameNative* keyFrame ) 
			: base( (KeyFrameNative*)VertexPoseKeyFrameNative.castToKeyFrame( keyFrame ) )
		{
			this.keyFrame = keyFrame;
		}

		/// <summary>
		/// Pose references are keyed by pose index with an influence weight. This class keeps no
		/// state of its own, so add, update and remove act only on the native list.
		/// </summary>
		public unsafe void AddPoseReference( int poseIndex, float influence )
		{
			VertexPoseKeyFrameNative.addPoseReference( keyFrame, poseIndex, influence );
		}

		public unsafe void UpdatePoseReference( int poseIndex, float influence )
		{
			VertexPoseKeyFrameNative.updatePoseReference( keyFrame, poseIndex, influence );
		}

		public unsafe void RemovePoseReference( int poseIndex )
		{
			VertexPoseKeyFrameNative.removePoseReference( keyFrame, poseIndex );
		}

		public unsafe void RemoveAllPoseReferences()
		{
			VertexPoseKeyFrameNative.removeAllPoseReferences( keyFrame );
		}
	}
}
