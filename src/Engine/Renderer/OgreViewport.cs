/*
 * Declares the calls into the native library for a viewport object that already exists. Every
 * method takes the native viewport pointer as _this and forwards to the export named in its
 * EntryPoint, using the library and calling convention from Wrapper. The struct holds no state, so
 * callers must own a valid viewport pointer before calling any of these. Values cross the boundary
 * as one-byte booleans, ANSI strings, raw native pointers, or structs passed by ref or out.
 */
using System;
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreViewport
	{
		/// <summary>
		/// The buffers value is passed through unchanged. I1 marshals clear as a single byte rather
		/// than the default four-byte Win32 BOOL, which matches a native one-byte bool.
		/// </summary>
		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_setClearEveryFrame", CallingConvention = Wrapper.convention)]
		public static extern unsafe void setClearEveryFrame( void* _this, [MarshalAs( UnmanagedType.I1 )] bool clear, uint buffers );

		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_getClearEveryFrame", CallingConvention = Wrapper.convention)]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getClearEveryFrame( void* _this );

		/// <summary>
		/// This returns a raw native address, not a ColorValue. Nothing on this side copies or
		/// converts the colour it points to.
		/// </summary>
		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_getBackgroundColour", CallingConvention = Wrapper.convention)]
		public static extern unsafe void* getBackgroundColour( void* _this );
		/// <param name="value">Will be overwritten.</param>
		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_setBackgroundColour", CallingConvention = Wrapper.convention)]
		public static extern unsafe void setBackgroundColour( void* _this, ref MathEx.ColorValue value );

		/// <summary>
		/// With out, the native side fills the Rect without the caller initializing it. Compare
		/// setDimensions, which takes the Rect by ref.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getDimensions", CallingConvention = Wrapper.convention )]
		public static extern unsafe void getDimensions( void* _this, out MathEx.Rect value );

		/// <param name="value">Will be overwritten.</param>
		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_setDimensions", CallingConvention = Wrapper.convention)]
		public static extern unsafe void setDimensions( void* _this, ref MathEx.Rect value );

		/// <summary>
		/// This returns four separate int outputs instead of a Rect, and the native call writes all
		/// four.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getActualPositionAndSize", CallingConvention = Wrapper.convention )]
		public static extern unsafe void getActualPositionAndSize( void* _this, out int left, out int top, out int width, out int height );

		/// <summary>
		/// The string comes back as an IntPtr, so the runtime neither converts nor frees the native
		/// string. Callers turn it into a managed string themselves, for example with
		/// Marshal.PtrToStringAnsi.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getRenderQueueInvocationSequenceName", CallingConvention = Wrapper.convention )]
		public static extern unsafe IntPtr getRenderQueueInvocationSequenceName( void* _this );
		/// <summary>
		/// LPStr makes a temporary null-terminated ANSI copy of the managed string that lasts only
		/// for the duration of the call.
		/// </summary>
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_setRenderQueueInvocationSequenceName", CallingConvention = Wrapper.convention )]
		public static extern unsafe void setRenderQueueInvocationSequenceName( void* _this, [MarshalAs( UnmanagedType.LPStr )] string value );

		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getShadowsEnabled", CallingConvention = Wrapper.convention )]
		[return: MarshalAs( UnmanagedType.I1 )]
		public static extern unsafe bool getShadowsEnabled( void* _this );
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_setShadowsEnabled", CallingConvention = Wrapper.convention )]
		public static extern unsafe void setShadowsEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] bool value );

		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_setOverlaysEnabled", CallingConvention = Wrapper.convention)]
		public static extern unsafe void setOverlaysEnabled( void* _this, [MarshalAs( UnmanagedType.I1 )] bool value );

		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getTarget", CallingConvention = Wrapper.convention )]
		public static extern unsafe void* getTarget( void* _this );

		/// <summary>
		/// This follows the same string rules as the render queue sequence name: a raw IntPtr comes
		/// back, and an LPStr string goes in.
		/// </summary>
		[DllImport(Wrapper.library, EntryPoint = "OgreViewport_getMaterialScheme", CallingConvention = Wrapper.convention)]
		public static extern unsafe IntPtr getMaterialScheme( void* _this );
		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_setMaterialScheme", CallingConvention = Wrapper.convention )]
		public static extern unsafe void setMaterialScheme( void* _this, [MarshalAs( UnmanagedType.LPStr )] string value );

		[DllImport( Wrapper.library, EntryPoint = "OgreViewport_getZOrder", CallingConvention = Wrapper.convention )]
		public static extern unsafe int getZOrder( void* _this );
	}
}
