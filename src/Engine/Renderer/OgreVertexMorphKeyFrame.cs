/*
 * Declares bindings for a native morph key frame: a cast to a base key frame pointer, plus setting
 * and getting its vertex buffer, all as untyped native pointers.
 */
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexMorphKeyFrame
	{
		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_castToKeyFrame",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* castToKeyFrame(
			void* _this );

		/// <summary>
		/// buf is passed as an untyped pointer and is what getVertexBuffer returns later.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_setVertexBuffer",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void setVertexBuffer(
			void* _this,
			void* buf );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexMorphKeyFrame_getVertexBuffer",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void* getVertexBuffer(
			void* _this );
	}
}
