/*
 * Binds native calls on a viewport from the OgreMain library. They cover clearing, background
 * colour, relative dimensions and actual pixel position and size. They also cover the render queue
 * invocation sequence name, shadow and overlay switches, material scheme, target and z-order.
 * Struct values such as Rect and ColorValue pass by reference, so their managed layout must match
 * what the native functions read and write.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace OgreInterop2
{
	unsafe struct ViewportInterop
	{
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setClearEveryFrame" )]
		public static extern void setClearEveryFrame( void* self, [MarshalAs( UnmanagedType.U1 )] bool clear,
			uint clearBuffers );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getClearEveryFrame" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getClearEveryFrame( void* self );

		/// <summary>
		/// Returns a pointer to the native colour rather than a ColorValue, while the setter takes
		/// the value by reference.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getBackgroundColour" )]
		public static extern void* getBackgroundColour( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setBackgroundColour" )]
		public static extern void setBackgroundColour( void* self, ref ColorValue value );

		/// <summary>
		/// out lets native code write the Rect straight into the caller's variable. The setter
		/// takes the same type by ref.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getDimensions" )]
		public static extern void getDimensions( void* self, out Rect value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setDimensions" )]
		public static extern void setDimensions( void* self, ref Rect value );

		/// <summary>
		/// All four values come back through out parameters in one call, with no separate getter
		/// for each.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getActualPositionAndSize" )]
		public static extern void getActualPositionAndSize( void* self, out int left, out int top, out int width,
			out int height );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getRenderQueueInvocationSequenceName" )]
		public static extern IntPtr getRenderQueueInvocationSequenceName( void* self );

		/// <summary>
		/// value has no MarshalAs, so it uses the default DllImport string marshalling rather than
		/// the LPWStr form used in the entity, material and skeleton declarations.
		/// setMaterialScheme is declared the same way.
		/// </summary>
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setRenderQueueInvocationSequenceName" )]
		public static extern void setRenderQueueInvocationSequenceName( void* self, string value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getShadowsEnabled" )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern bool getShadowsEnabled( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setShadowsEnabled" )]
		public static extern void setShadowsEnabled( void* self, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setOverlaysEnabled" )]
		public static extern void setOverlaysEnabled( void* self, [MarshalAs( UnmanagedType.U1 )] bool value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getTarget" )]
		public static extern void* getTarget( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getMaterialScheme" )]
		public static extern IntPtr getMaterialScheme( void* self );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_setMaterialScheme" )]
		public static extern void setMaterialScheme( void* self, string value );

		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint = "OgreViewport_getZOrder" )]
		public static extern int getZOrder( void* self );
	}
}
