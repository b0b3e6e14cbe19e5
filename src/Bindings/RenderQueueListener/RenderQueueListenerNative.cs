/*
 * Declares the native constructor and destructor for a listener object that lives in OgreMain.dll.
 */
using System;
using System.Runtime.InteropServices;

namespace Bindings.RenderQueueListener
{
    internal unsafe partial struct RenderQueueListenerNative
    {
        /// <summary>
        /// Pair each pointer returned here with one DeleteListener call to release it.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "MyOgreRenderQueueListener_New", CallingConvention = CallingConvention.Cdecl)]
        public static extern void* CreateListener(IntPtr p0, RenderQueueEvents p1, RenderQueueOptions p2);
        
        [DllImport("OgreMain.dll", EntryPoint = "MyOgreRenderQueueListener_Delete", CallingConvention = CallingConvention.Cdecl)]
        public static extern void DeleteListener(void* p0);
    }
}
