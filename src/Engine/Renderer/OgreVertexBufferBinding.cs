/*
 * Declares bindings for a native vertex buffer binding, which associates 32-bit source slots with
 * native buffer pointers. A slot can be set, tested, unset, or fetched by source; all slots can be
 * cleared together, and the total count can be read.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexBufferBinding
	{
		/// <summary>
		/// buffer is passed as an untyped pointer, and source is the slot that isBufferBound,
		/// unsetBinding and getBuffer take later.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_setBinding",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setBinding(
			void* _this,
			Int32 source, void* buffer );

		/// <summary>
		/// The U1 return attribute reads the result as a one-byte bool.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_isBufferBound",
			CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static unsafe extern Boolean isBufferBound(
			void* _this,
			Int32 source );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_unsetBinding",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void unsetBinding(
			void* _this,
			Int32 source );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_unsetAllBindings",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void unsetAllBindings(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_getBuffer",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getBuffer(
			void* _this,
			Int32 source );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexBufferBinding_getBufferCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getBufferCount(
			void* _this );
	}
}
