/*
 * Declares Cdecl entry points into OgreMain.dll that set a native scene node's transform and
 * visibility, refresh it, read its world bounds, and attach or detach objects. Vectors and the
 * orientation cross as references to managed structs, so their memory layout must match the native
 * types field for field.
 */
using System.Runtime.InteropServices;

namespace OgreSceneNodeInterop
{
    internal unsafe struct SceneNodeNative
    {
        /// <summary>
        /// ref gives native code the address of the caller's Vec3, so the value is read in place
        /// for the duration of the call.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_setPosition", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPosition(void* p0, ref Engine.MathEx.Vec3 p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_setOrientation", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetOrientation(void* p0, ref OgreInterop2.QuaternionData p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_setScale", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetScale(void* p0, ref Engine.MathEx.Vec3 p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_setVisible", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetVisible(void* p0, [MarshalAs(UnmanagedType.U1)] bool p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_update", CallingConvention = CallingConvention.Cdecl)]
        public static extern void Update(void* p0, [MarshalAs(UnmanagedType.U1)] bool p1, [MarshalAs(UnmanagedType.U1)] bool p2);
        
        /// <summary>
        /// Both corners and the trailing flag are written through out parameters. The flag is one
        /// byte, like the bools passed to SetVisible and Update.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_getWorldAABB", CallingConvention = CallingConvention.Cdecl)]
        public static extern void GetWorldAABB(void* p0, out Engine.MathEx.Vec3 p1, out Engine.MathEx.Vec3 p2, [MarshalAs(UnmanagedType.U1)] out bool p3);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_attachObject", CallingConvention = CallingConvention.Cdecl)]
        public static extern void AttachObject(void* p0, void* p1);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreSceneNode_detachObject", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DetachObject(void* p0, void* p1);
    }
}
