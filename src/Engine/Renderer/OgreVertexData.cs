/*
 * Declares bindings for native vertex data. New takes a root pointer and returns the handle that
 * every other call takes as _this, and Delete is the counterpart to New. The other calls reach the
 * declaration and buffer binding as untyped pointers, read and write the vertex start and count,
 * clone the data, and restructure its buffers.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexData
	{
		/// <summary>
		/// root is an untyped native pointer passed through unchanged.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_New",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* New(
			void* root );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_Delete",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void Delete(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_getVertexDeclaration",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getVertexDeclaration(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_getVertexBufferBinding",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getVertexBufferBinding(
			void* _this );

		/// <summary>
		/// Vertex start and count use signed 32-bit values on the managed side.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_getVertexStart",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getVertexStart(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_setVertexStart",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setVertexStart(
			void* _this,
			Int32 value );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_getVertexCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getVertexCount(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_setVertexCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setVertexCount(
			void* _this,
			Int32 value );

		/// <summary>
		/// copyData is sent as one byte, and the clone comes back as an untyped pointer.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_clone",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* clone(
			void* _this,
			[MarshalAs( UnmanagedType.U1 )]Boolean copyData );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_closeGapsInBindings",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void closeGapsInBindings(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_removeUnusedBuffers",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removeUnusedBuffers(
			void* _this );

		/// <summary>
		/// The managed name starts with an underscore but the native export does not, and
		/// EntryPoint decides what gets bound. Renaming the method is harmless, but EntryPoint must
		/// stay as it is. Both flags are sent as single bytes.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexData_reorganizeBuffers",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void _reorganizeBuffers(
			void* _this,
			[MarshalAs( UnmanagedType.U1 )]Boolean hasSkeletalAnimation,
			[MarshalAs( UnmanagedType.U1 )]Boolean hasVertexAnimation );
	}
}
