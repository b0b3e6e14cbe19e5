/*
 * Declares native calls on an animation: they read its name and length, create and destroy vertex
 * and node tracks by integer handle, and list the existing tracks. Listing works through
 * callbacks, because native code invokes the supplied delegate with a pointer for each track it
 * reports. The nested enums and delegate types live in the same struct, so callers reach them
 * through it.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
using Engine.Renderer;

namespace OgreNative.Misc
{
	unsafe struct AnimationNative
	{
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getName", CallingConvention = CallingConvention.Cdecl )]
		public unsafe static extern IntPtr getName( void* _this);
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getLength", CallingConvention = CallingConvention.Cdecl )]
		public unsafe static extern float getLength( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createVertexTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createVertexTrack( void* _this, int handle, Engine.Renderer.VertexAnimationType animType );
		/// <summary>
		/// This second overload shares its managed name but binds a separate export through
		/// EntryPoint, and C# picks between the two by the extra targetMode pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createVertexTrack2", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createVertexTrack( void* _this, int handle, void* targetMode, Engine.Renderer.VertexAnimationType animType );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_destroyVertexTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void destroyVertexTrack( void* _this, int handle );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getVertexTracks", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getVertexTracks( void* _this, getVertexTracksDelegete callback );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createNodeTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createNodeTrack( void* _this, int handle );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_destroyNodeTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void destroyNodeTrack( void* _this, int handle );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getNodeTracks", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getNodeTracks( void* _this, getNodeTracksDelegete callback );

		/// <summary>
		/// Members take implicit values, IM_LINEAR being 0 and IM_SPLINE 1, so reordering them
		/// changes their numbers.
		/// </summary>
		public enum InterpolationMode
		{
			IM_LINEAR,
			IM_SPLINE,
		}

		public enum RotationInterpolationMode
		{
			RIM_LINEAR,
			RIM_SPHERICAL,       //INTERPOLATION = SLERP =  Spherical linear interpolation    
		}

		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getVertexTracksDelegete( IntPtr track );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public delegate void getNodeTracksDelegete( IntPtr track );
	}
}
