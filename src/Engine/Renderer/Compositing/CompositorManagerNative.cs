/*
 * Declares native entry points for creating, looking up and editing compositor chains, plus one
 * call that fills a list of all registered compositors. The void* values passed in and out are
 * opaque native pointers that managed code only hands back to these calls. Every import uses the
 * Cdecl convention.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer.Compositing
{
    internal partial struct CompositorManagerNative
    {
        /// <summary>
        /// No CharSet is given, so the name string is marshaled as ANSI, the DllImport default.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_create", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* OgreCompositorManager_create(string name);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_getByName", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* OgreCompositorManager_getByName(string name);

        /// <summary>
        /// addPosition crosses as a plain int, and its meaning is set by the native side.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_addCompositor", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void* OgreCompositorManager_addCompositor(void* chain, string compositorName, int addPosition);

        /// <summary>
        /// U1 sends the flag as one byte instead of the default four-byte BOOL, so the native
        /// parameter must also be one byte wide.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_setCompositorEnabled", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreCompositorManager_setCompositorEnabled(void* chain, string compositorName, [MarshalAs(UnmanagedType.U1)] bool enabled);

        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_removeCompositor", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreCompositorManager_removeCompositor(void* chain, string compositorName);

        /// <summary>
        /// Only the chain pointer is passed here, with no compositor name.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_removeCompositorChain", CallingConvention = CallingConvention.Cdecl)]
        public static extern unsafe void OgreCompositorManager_removeCompositorChain(void* chain);

        /// <summary>
        /// Retrieves a collection of all registered compositors.
        /// </summary>
        [DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreCompositorManager_getCompositors", CallingConvention = CallingConvention.Cdecl)]
        public static extern void OgreCompositorManager_getCompositors(CompositorManagerNative.NativeList list);
    }
}
