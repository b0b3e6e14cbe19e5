/*
 * Declares native calls on a compositor handle: they delete it, read its name, count and fetch
 * techniques by index, create a technique, load it and count supported techniques. Every call
 * takes the handle pointer first. After Delete, that pointer must not be passed to any other call.
 */
using System;
using System.Runtime.InteropServices;
using Engine;
using Engine.MathEx;

namespace OgreNative.Misc
{
    internal unsafe struct CompositorPtrNative
    {
        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_Delete", CallingConvention = CallingConvention.Cdecl )]
        public static extern void Delete( void* _this );

        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getName", CallingConvention = CallingConvention.Cdecl )]
        public static extern IntPtr getName( void* _this );
        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getNumTechniques", CallingConvention = CallingConvention.Cdecl )]
        public static extern Int32 getNumTechniques( void* _this );
        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getTechnique", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* getTechnique( void* _this, Int32 tech );
        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_createTechnique", CallingConvention = CallingConvention.Cdecl )]
        public static extern void* createTechnique( void* _this );
        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_load", CallingConvention = CallingConvention.Cdecl )]
        public static extern void load( void* _this );

        [DllImport( "OgreMain", EntryPoint = "OgreCompositorPtr_getNumSupportedTechniques", CallingConvention = CallingConvention.Cdecl )]
        public static extern Int32 getNumSupportedTechniques( void* _this );
    }
}
