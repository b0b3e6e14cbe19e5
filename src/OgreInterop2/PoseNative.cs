/*
 * Reads and edits a native morph pose, which is a set of vertex offsets keyed by vertex index. The
 * indices are fetched in two steps: first ask for the count, then pass a buffer of at least that
 * many ints to be filled.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.MathEx;

namespace OgreInterop2
{
	internal struct PoseNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe IntPtr getName( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgrePose_addVertex", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void addVertex( void* thisObject, uint index, ref Vec3 offset );// void addVertex(uint index, const Vec3& offset);

		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffsetsIndicesCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe int getVertexOffsetsIndicesCount( void* thisObject );

		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffsetsIndices", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getVertexOffsetsIndices( void* thisObject, int* data );
		
		/// <summary>
		/// The offset is copied into returnValue, so the caller gets a value rather than the
		/// pointer the native signature returns.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffset", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void getVertexOffset( void* thisObject, int index, out Vec3 returnValue );// const Vec3* getVertexOffset(int index);
	}
}
