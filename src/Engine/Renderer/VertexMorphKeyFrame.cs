/*
 * Wraps a native morph keyframe. The base KeyFrame receives the same object cast to the keyframe
 * type, while this class keeps its own pointer for the vertex buffer calls, and GetVertexBuffer
 * builds a new wrapper on every call.
 */
namespace Engine.Renderer
{
	public sealed class VertexMorphKeyFrame : KeyFrame
	{
		unsafe b.bn* __native;

		internal unsafe VertexMorphKeyFrame( b.bn* __native )
			: base( ( b.bN* )b.bn.castToKeyFrame( ( void* )__native ) )
		{
			this.__native = __native;
		}

		public unsafe void SetVertexBuffer( HardwareVertexBuffer buffer )
		{
			b.bn.setVertexBuffer( ( void* )__native, ( void* )buffer.__native );
		}

		public unsafe HardwareVertexBuffer GetVertexBuffer()
		{
			c.cl* p = ( c.cl* )b.bn.getVertexBuffer( ( void* )__native );
			return new HardwareVertexBuffer( p );
		}
	}
}
