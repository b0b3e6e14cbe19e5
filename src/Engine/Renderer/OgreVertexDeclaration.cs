/*
 * Declares bindings for a native vertex declaration, which holds a list of elements. Each element
 * is described by source, offset, type, semantic and index. Elements can be counted, read by
 * position, added, inserted, modified, removed by position or by semantic and index, sorted, or
 * cleared. getMaxSource and getVertexSize query the declaration by source. No element object
 * crosses the boundary; each element travels as its five separate fields.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	struct OgreVertexDeclaration
	{
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_getElementCount",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getElementCount(
			void* _this );

		/// <summary>
		/// index picks the element's position in the list, and its five fields are written through
		/// out parameters. elementIndex is the element's own index field, not its position.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_getElement",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void getElement(
			void* _this,
			Int32 index,
			out Int32 source, out Int32 offset, out VertexElementType type, out VertexElementSemantic semantic, out Int32 elementIndex );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_sort",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void sort(
			void* _this );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_getMaxSource",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getMaxSource(
			void* _this );

		/// <summary>
		/// The five fields follow the order source, offset, type, semantic, index, which
		/// insertElement and modifyElement also use.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_addElement",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void addElement(
			void* _this,
			Int32 source, Int32 offset, VertexElementType type, VertexElementSemantic semantic, Int32 index );

		/// <summary>
		/// atPosition is where the new element goes in the list, and the remaining arguments are
		/// its fields.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_insertElement",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void insertElement(
			void* _this,
			Int32 atPosition,
			Int32 source, Int32 offset, VertexElementType type, VertexElementSemantic semantic, Int32 index );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_removeElement",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removeElement(
			void* _this,
			Int32 elementIndex );

		/// <summary>
		/// Unlike removeElement, this identifies the element by semantic and index rather than by
		/// its position.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_removeElement2",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removeElement2(
			void* _this,
			VertexElementSemantic semantic, Int32 index );

		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_removeAllElements",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void removeAllElements(
			void* _this );

		/// <summary>
		/// elementIndex selects the position to change, and the remaining arguments are the new
		/// field values.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_modifyElement",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern void modifyElement(
			void* _this,
			Int32 elementIndex,
			Int32 source, Int32 offset, VertexElementType type, VertexElementSemantic semantic, Int32 index );

		/// <summary>
		/// source selects which buffer slot the vertex size is computed for.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreVertexDeclaration_getVertexSize",
			CallingConvention = CallingConvention.Cdecl )]
		public static unsafe extern Int32 getVertexSize(
			void* _this,
			Int32 source );
	}
}
