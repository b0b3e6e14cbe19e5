/*
 * Declares bindings for a native vertex animation track. They read its animation type, create pose
 * or morph key frames at a float time position, fetch key frames by index, and cast the track to a
 * base animation track pointer. Created and fetched key frames come back as untyped native
 * pointers.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexAnimationTrack
	{
		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_castToAnimationTrack",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* castToAnimationTrack(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_getAnimationType",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern VertexAnimationType getAnimationType(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_createVertexPoseKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* createVertexPoseKeyFrame(
			void* _this,
			Single timePosition );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_createVertexMorphKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* createVertexMorphKeyFrame(
			void* _this,
			Single timePosition );

		/// <summary>
		/// index is a UInt16, so callers holding an Int32 must convert it, and values above 65535
		/// cannot be passed.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexAnimationTrack_getKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getKeyFrame(
			void* _this,
			UInt16 index );
	}
}
