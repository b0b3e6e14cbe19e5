/*
 * Declares the native entry points for an animation object in the OgreMain library, each taking
 * the animation as an untyped pointer in _this. Callers read its name and length, create and
 * destroy vertex and node tracks by integer handle, and list existing tracks through callbacks
 * that native code invokes with one track pointer per call.
 */
using System;
using System.Runtime.InteropServices;
using System.Security;
using Engine.MathEx;
namespace Engine.Renderer
{
	/// <summary>
	/// Size = 1 gives a one-byte layout with no fields, so the struct only groups the static
	/// imports.
	/// </summary>
	[StructLayout( LayoutKind.Sequential, Size = 1 )]
	unsafe struct OgreAnimation
	{
		/// <summary>
		/// The name comes back as a raw IntPtr, which the marshaller neither converts nor frees, so
		/// reading the text is left to the caller.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getName", CallingConvention = CallingConvention.Cdecl )]
		public static extern IntPtr getName( void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getLength", CallingConvention = CallingConvention.Cdecl )]
		public static extern float getLength( void* _this );

		/// <summary>
		/// The members take the implicit values 0 and 1, and any value passed across the boundary
		/// must match the native ordering, so reordering them changes their meaning.
		/// </summary>
		public enum InterpolationMode
		{
			IM_LINEAR,
			IM_SPLINE
		};
		public enum RotationInterpolationMode
		{
			RIM_LINEAR,
			RIM_SPHERICAL
		};

		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createVertexTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createVertexTrack( void* _this, int handle, VertexAnimationType animationType );
		/// <summary>
		/// This overload is bound to a separate entry point because exported C functions cannot be
		/// overloaded, and it also passes a target data pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createVertexTrack2", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createVertexTrack( void* _this, int handle, void* targetData, VertexAnimationType animationType );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_destroyVertexTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void destroyVertexTrack( void* _this, int handle );
		/// <summary>
		/// The delegate is marshalled as a cdecl function pointer that the runtime keeps alive only
		/// for the call it is passed to, so native code must not hold it afterwards.
		/// </summary>
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void getVertexTracksDelegete( IntPtr track );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getVertexTracks", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getVertexTracks( void* _this, getVertexTracksDelegete callback );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_createNodeTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void* createNodeTrack( void* _this, int handle );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_destroyNodeTrack", CallingConvention = CallingConvention.Cdecl )]
		public static extern void destroyNodeTrack( void* _this, int handle );
		[UnmanagedFunctionPointer( CallingConvention.Cdecl )]
		public unsafe delegate void getNodeTracksDelegete( IntPtr track );
		[DllImport( "OgreMain", EntryPoint = "OgreAnimation_getNodeTracks", CallingConvention = CallingConvention.Cdecl )]
		public static extern void getNodeTracks( void* _this, getNodeTracksDelegete callback );
	}
}
