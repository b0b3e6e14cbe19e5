/*
 * Declares Cdecl entry points into OgreMain.dll that edit the pose references of a native vertex
 * pose key frame. The frame is addressed by the raw pointer p0.
 */
using System.Runtime.InteropServices;

namespace Bindings.VertexPoseKeyFrame
{
    internal unsafe struct VertexPoseKeyFrameNative
    {
        /// <summary>
        /// The cast is done by native code because a void* carries no type, so the managed side can
        /// neither check nor adjust the pointer itself.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgreVertexPoseKeyFrame_castToKeyFrame", CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CastToKeyFrame(void* p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreVertexPoseKeyFrame_addPoseReference", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AddPoseReference(void* p0, int p1, float p2);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreVertexPoseKeyFrame_updatePoseReference", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UpdatePoseReference(void* p0, int p1, float p2);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreVertexPoseKeyFrame_removePoseReference", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RemovePoseReference(void* p0, int p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreVertexPoseKeyFrame_removeAllPoseReferences", CallingConvention = CallingConvention.Cdecl)]
        public static extern void RemoveAllPoseReferences(void* p0);
    }
}
