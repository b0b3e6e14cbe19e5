/*
 * Wraps a native morph key frame and gives the base key frame the same pointer cast to its general
 * form. The vertex buffer is passed to and read from the native side, and GetVertexBuffer builds a
 * new wrapper on every call.
 */
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using Engine;
using Engine.Utils;
using Engine.MathEx;
using Interop;
using OgreInterop;


namespace Engine.Renderer
{
	public sealed class VertexMorphKeyFrame : KeyFrame
	{
		unsafe VertexMorphKeyFrameNative* keyFrame;
	
		internal unsafe VertexMorphKeyFrame( VertexMorphKeyFrameNative* keyFrame ) 
			: base( (KeyFrameNative*)VertexMorphKeyFrameNative.castToKeyFrame( keyFrame ) )
		{
			this.keyFrame = keyFrame;
		}

		public unsafe void SetVertexBuffer( HardwareVertexBuffer buffer )
		{
			VertexMorphKeyFrameNative.setVertexBuffer( keyFrame, buffer.NativeVertexBuffer );
		}

		public unsafe HardwareVertexBuffer GetVertexBuffer()
		{
			HardwareVertexBufferPtrNative* ret = (HardwareVertexBufferPtrNative*)VertexMorphKeyFrameNative.getVertexBuffer( keyFrame );
			return new HardwareVertexBuffer( ret );
		}

	}
}
