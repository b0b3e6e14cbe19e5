/*
 * Declares native calls on a skeleton from the OgreMain library. They name, save and reload it,
 * list and create bones and animations, set the binding pose, reset it and read or set its blend
 * mode. They also merge animations from a second skeleton. save, reload and
 * mergeSkeletonAnimations return a one-byte bool together with an out pointer through which native
 * code can report error text.
 */
using System;
using System.Runtime.InteropServices;
using Engine.Renderer;

namespace OgreInterop2
{
	unsafe struct SkeletonInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getName" )]
		public static extern IntPtr getName( void* self );

		/// <summary>
		/// The callee writes error as a pointer to native text. When it is set, and who releases
		/// it, are left to the native side.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_save" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool save( void* self, [MarshalAs( UnmanagedType.LPWStr )] string fileName,
			out IntPtr error );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_reload" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool reload( void* self, out IntPtr error );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getNumBones" )]
		public static extern int getNumBones( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getBone" )]
		public static extern void* getBone( void* self, int index );

		/// <summary>
		/// SkeletonAnimationBlendMode crosses as its underlying integer in both directions, so its
		/// values must match the native enum.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getBlendMode" )]
		public static extern SkeletonAnimationBlendMode getBlendMode( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_setBlendMode" )]
		public static extern void setBlendMode( void* self, SkeletonAnimationBlendMode value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_createBone" )]
		public static extern void* createBone( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_setBindingPose" )]
		public static extern void setBindingPose( void* self );

		/// <summary>
		/// resetManualBones is sent as a single byte, like every bool parameter and result in this
		/// struct.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_reset" )]
		public static extern void reset( void* self, [MarshalAs( UnmanagedType.U1 )] bool resetManualBones );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getNumAnimations" )]
		public static extern int getNumAnimations( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_getAnimation" )]
		public static extern void* getAnimation( void* self, int index );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_createAnimation" )]
		public static extern void* createAnimation( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name,
			float length );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_removeAnimation" )]
		public static extern void removeAnimation( void* self, [MarshalAs( UnmanagedType.LPWStr )] string name );

		/// <summary>
		/// source is a second native skeleton pointer, and self receives its animations.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreSkeleton_mergeSkeletonAnimations" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool mergeSkeletonAnimations( void* self, void* source, out IntPtr error );
	}
}
