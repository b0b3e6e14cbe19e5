/*
 * Wraps a native pose: it exposes the pose name and lets per-vertex offsets be added and read back
 * by vertex index.
 */
using Engine.MathEx;

namespace Engine.Renderer
{
	public sealed class Pose
	{
		unsafe OgreInterop2.PoseNative* native;

		internal unsafe Pose( OgreInterop2.PoseNative* native )
		{
			this.native = native;
		}

		public unsafe string Name
		{
			get { return OgreInterop2.NativeBridge.ReadOutString( OgreInterop2.PoseNative.getName( native ) ); }
		}

		public unsafe void AddVertex( int index, Vec3 offset )
		{
			OgreInterop2.PoseNative.addVertex( native, (uint)index, ref offset );
		}

		/// <summary>
		/// Gets the count first, then pins a managed array of that size with fixed so the native
		/// call fills it in place. A count of zero gives an empty array.
		/// </summary>
		public unsafe int[] GetVertexOffsetIndices()
		{
			int count = OgreInterop2.PoseNative.getVertexOffsetsIndicesCount( native );
			int[] indices = new int[ count ];

			fixed( int* pointer = indices )
			{
				OgreInterop2.PoseNative.getVertexOffsetsIndices( native, pointer );
			}

			return indices;
		}

		public unsafe Vec3 GetVertexOffset( int index )
		{
			Vec3 result;
			OgreInterop2.PoseNative.getVertexOffset( native, index, out result );
			return result;
		}
	}
}
