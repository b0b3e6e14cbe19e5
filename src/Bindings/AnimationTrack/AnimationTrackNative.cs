/*
 * Declares raw Cdecl entry points into OgreMain.dll for an animation track, each taking the native
 * track pointer as its first argument.
 */
using System.Runtime.InteropServices;

namespace Bindings.AnimationTrack
{
    internal unsafe struct AnimationTrackNative
    {
        [DllImport("OgreMain.dll", EntryPoint = "OgreAnimationTrack_getHandle", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetHandle(void* p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreAnimationTrack_optimise", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Optimise(void* p0);
    }
}
