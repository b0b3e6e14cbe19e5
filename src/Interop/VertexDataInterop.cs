/*
 * Wraps a native vertex data object through OgreMain exports. New builds one from a manager
 * pointer and Delete releases it, and every other call reads or changes it through that same
 * pointer. The declaration and buffer binding getters hand back further opaque pointers, such as
 * the one the VertexDeclarationInterop calls take. Starts and counts cross as 32-bit ints, so
 * values above int.MaxValue cannot be expressed.
 */
using System.Runtime.InteropServices;
namespace Interop {
	internal unsafe struct VertexDataInterop {
		/// <summary>
		/// The returned pointer is the handle the other calls here expect, and the garbage
		/// collector never frees native memory, so each pointer from New needs a matching Delete.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexData_New", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* New(void* manager);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Delete(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_getVertexDeclaration", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getVertexDeclaration(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_getVertexBufferBinding", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getVertexBufferBinding(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_getVertexStart", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getVertexStart(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_setVertexStart", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setVertexStart(void* vertexData, int start);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_getVertexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getVertexCount(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_setVertexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setVertexCount(void* vertexData, int count);


		/// <summary>
		/// copyData is marshaled as a one-byte bool to match a C++ bool, and the result is a
		/// pointer separate from the input.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexData_clone", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* clone(void* vertexData, [MarshalAs(UnmanagedType.U1)] bool copyData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_closeGapsInBindings", CallingConvention = CallingConvention.Cdecl)]
		public static extern void closeGapsInBindings(void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreVertexData_removeUnusedBuffers", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removeUnusedBuffers(void* vertexData);


		/// <summary>
		/// The managed name has a leading underscore while the entry point has none; both flags
		/// travel as one-byte bools.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreVertexData_reorganizeBuffers", CallingConvention = CallingConvention.Cdecl)]
		public static extern void _reorganizeBuffers(void* vertexData, [MarshalAs(UnmanagedType.U1)] bool useShared, [MarshalAs(UnmanagedType.U1)] bool autoRelease);
	}
}
