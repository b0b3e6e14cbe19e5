/*
 * Declares calls into the native OgreMain library for a node animation track, always passing the
 * track as an opaque pointer with the C calling convention; the struct keeps no state of its own.
 */
using System.Runtime.InteropServices;
namespace Interop {
	internal unsafe struct NodeAnimationTrackInterop {
		[DllImport("OgreMain", EntryPoint = "OgreNodeAnimationTrack_castToAnimationTrack", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* castToAnimationTrack(void* track);


		[DllImport("OgreMain", EntryPoint = "OgreNodeAnimationTrack_getAssociatedNode", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getAssociatedNode(void* track);


		[DllImport("OgreMain", EntryPoint = "OgreNodeAnimationTrack_setAssociatedNode", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setAssociatedNode(void* track, void* node);


		/// <summary>
		/// timePos crosses as a single-precision float, and the new key frame comes back as another
		/// raw pointer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreNodeAnimationTrack_createNodeKeyFrame", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* createNodeKeyFrame(void* track, float timePos);
	}
}
