/*
 * Wraps a native pose: reading its name, adding a vertex offset by index, and reading the stored
 * offsets back as a list of indices plus one offset per index.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;

namespace Engine.Renderer
{
	/// <summary>
	/// Ogre.Pose Wrapper.
	/// </summary>
	unsafe struct OgrePose
	{
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getName( void* _this );
		[DllImport( "OgreMain", EntryPoint = "OgrePose_addVertex", CallingConvention = CallingConvention.Cdecl )]
		public static extern void addVertex( void* _this, System.UInt32 index, ref Vec3 offset );
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffsetsIndicesCount", CallingConvention = CallingConvention.Cdecl )]
		public static extern System.Int32 getVertexOffsetsIndicesCount( void* _this );
		/// <summary>
		/// No length goes with indexBuffer, so the caller must size it;
		/// getVertexOffsetsIndicesCount is the one count this wrapper provides for that.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffsetsIndices", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getVertexOffsetsIndices( void* _this, System.Int32* indexBuffer );
		/// <summary>
		/// Writes the offset straight into the caller's Vec3.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgrePose_getVertexOffset", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getVertexOffset( void* _this, System.Int32 index, out Vec3 vector );
	}
}
