/*
 * Declares Cdecl entry points into OgreMain.dll that query properties of a pixel format and decode
 * one packed pixel into four float channels. The format is passed by value as the managed enum, so
 * its underlying values must match the native ones.
 */
using System;
using System.Runtime.InteropServices;

namespace Bindings.PixelUtil
{
    internal unsafe struct PixelUtilNative
    {
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_getNumElemBytes", CallingConvention = CallingConvention.Cdecl)]
        public static extern int GetNumElemBytes(Engine.Renderer.PixelFormat p0);
        
        /// <summary>
        /// U1 reads the result as a single byte, which matches a C++ bool rather than the default
        /// four-byte BOOL; the other predicates do the same.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_hasAlpha", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool HasAlpha(Engine.Renderer.PixelFormat p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_isFloatingPoint", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsFloatingPoint(Engine.Renderer.PixelFormat p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_isCompressed", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsCompressed(Engine.Renderer.PixelFormat p0);
        
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_isDepth", CallingConvention = CallingConvention.Cdecl)]
        [return: MarshalAs(UnmanagedType.U1)]
        public static extern bool IsDepth(Engine.Renderer.PixelFormat p0);
        
        /// <summary>
        /// The four channels come back through out parameters, and p5 is a bare address, so the
        /// caller keeps the source bytes alive, and pinned if they are managed, during the call.
        /// </summary>
        [DllImport("OgreMain.dll", EntryPoint = "OgrePixelUtil_unpackColour", CallingConvention = CallingConvention.Cdecl)]
        public static extern void UnpackColour(out float p0, out float p1, out float p2, out float p3, Engine.Renderer.PixelFormat p4, IntPtr p5);
    }
}
