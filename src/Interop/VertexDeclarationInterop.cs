/*
 * Edits a native vertex declaration through OgreMain exports. Callers read elements one at a time
 * by position, add, insert, modify or remove them, and ask for the vertex size per buffer source.
 * Each element is described by five values: source, offset, type, semantic and index. The type and
 * semantic enums cross as their integral values, so their numbering must match the native
 * definitions.
 */
using System.Runtime.InteropServices;
namespace Interop {
	internal unsafe struct VertexDeclarationInterop {
		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_getElementCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getElementCount(void* declaration);


		/// <summary>
		/// All five values come back through out parameters. elementIndex is a position, so reading
		/// every element loops from 0 to getElementCount() minus one; for example, a count of 3
		/// gives positions 0, 1 and 2.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_getElement", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getElement(void* declaration, int elementIndex, out int source, out int offset, out Engine.Renderer.VertexElementType type, out Engine.Renderer.VertexElementSemantic semantic, out int index);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_sort", CallingConvention = CallingConvention.Cdecl)]
		public static extern void sort(void* declaration);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_getMaxSource", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getMaxSource(void* declaration);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_addElement", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addElement(void* declaration, int source, int offset, Engine.Renderer.VertexElementType type, Engine.Renderer.VertexElementSemantic semantic, int index);


		/// <summary>
		/// Takes the same five element values as addElement, with the insert position placed before
		/// them.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_insertElement", CallingConvention = CallingConvention.Cdecl)]
		public static extern void insertElement(void* declaration, int atPosition, int source, int offset, Engine.Renderer.VertexElementType type, Engine.Renderer.VertexElementSemantic semantic, int index);


		/// <summary>
		/// Removes by position, while removeElement2 picks the element to remove by semantic and
		/// index instead.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_removeElement", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeElement(void* declaration, int elementIndex);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_removeElement2", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeElement2(void* declaration, Engine.Renderer.VertexElementSemantic semantic, int index);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_removeAllElements", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeAllElements(void* declaration);


		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_modifyElement", CallingConvention = CallingConvention.Cdecl)]
		public static extern void modifyElement(void* declaration, int elementIndex, int source, int offset, Engine.Renderer.VertexElementType type, Engine.Renderer.VertexElementSemantic semantic, int index);


		/// <summary>
		/// Size is asked for one source at a time, so a declaration that uses sources 0 and 1 needs
		/// two calls.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexDeclaration_getVertexSize", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getVertexSize(void* declaration, int source);
	}
}
