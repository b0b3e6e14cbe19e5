/*
 * Declares Cdecl entry points into OgreMain.dll that read and write a native composition pass
 * through its raw pointer p0. Getters and setters come in pairs: the pass type crosses as the
 * managed enum value, and strings cross in two different ways.
 */
using System;
using System.Runtime.InteropServices;

namespace Bindings.CompositionPass
{
    internal unsafe struct CompositionPassNative
    {
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_getType", CallingConvention = CallingConvention.Cdecl)]
        public static extern Engine.Renderer.CompositionPass.PassType GetPassType(void* p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_setType", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetPassType(void* p0, Engine.Renderer.CompositionPass.PassType p1);
        
        /// <summary>
        /// Returns a raw address instead of a string, so no marshaller copy is made here; the
        /// caller converts it, for example with Marshal.PtrToStringAnsi.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_getMaterialName", CallingConvention = CallingConvention.Cdecl)]
        public static extern IntPtr GetMaterialName(void* p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_setMaterialName", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetMaterialName(void* p0, string p1);
        
        /// <summary>
        /// Each managed string is copied into a temporary native buffer that lasts only for the
        /// call.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_setInput", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetInput(void* p0, int p1, string p2);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_getIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern uint GetIdentifier(void* p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgreCompositionPass_setIdentifier", CallingConvention = CallingConvention.Cdecl)]
        public static extern void SetIdentifier(void* p0, uint p1);
    }
}
