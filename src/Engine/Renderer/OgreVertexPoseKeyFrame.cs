/*
 * Declares bindings for a native pose key frame. They cast it to a base key frame pointer, add or
 * update a pose reference, remove one, or remove them all. Each reference pairs a 32-bit pose
 * index with a float influence.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexPoseKeyFrame
	{
		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_castToKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* castToKeyFrame(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_addPoseReference",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void addPoseReference(
			void* _this,
			Int32 poseIndex, Single influence );

		/// <summary>
		/// Takes the same pose index and influence as addPoseReference.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_updatePoseReference",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void updatePoseReference(
			void* _this,
			Int32 poseIndex, Single influence );

		/// <summary>
		/// Only the pose index is needed to name the reference to remove.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_removePoseReference",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removePoseReference(
			void* _this,
			Int32 poseIndex );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexPoseKeyFrame_removeAllPoseReferences",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removeAllPoseReferences(
			void* _this );
	}
}
