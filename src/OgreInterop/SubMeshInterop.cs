/*
 * Reads and changes a native sub-mesh through OgreMain: its material name, vertex and index data
 * pointers, the shared-vertices flag, LOD face list entries and bone assignments. The vertex and
 * index data pointers are the handles that VertexDataInterop and IndexDataInterop take. Every call
 * is a stateless wrapper keyed by the sub-mesh pointer.
 */
using System;
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct SubMeshInterop {
		/// <summary>
		/// The result is returned as an IntPtr rather than a string, so the marshaler does not take
		/// ownership of the native buffer or free it; the caller converts the pointer itself.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getMaterialName", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getMaterialName(void* subMesh);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_setMaterialName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setMaterialName(void* subMesh, [MarshalAs(UnmanagedType.LPWStr)] string name);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getVertexData", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getVertexData(void* subMesh);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_setVertexData", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setVertexData(void* subMesh, void* vertexData);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getIndexData", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getIndexData(void* subMesh);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_setIndexData", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setIndexData(void* subMesh, void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getUseSharedVertices", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool getUseSharedVertices(void* subMesh);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_setUseSharedVertices", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setUseSharedVertices(void* subMesh, [MarshalAs(UnmanagedType.U1)] bool useShared);


		/// <summary>
		/// Read the list by calling getLodFaceList_item for each index from 0 to this size minus
		/// one; for example, a size of 2 gives items 0 and 1.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getLodFaceList_size", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getLodFaceList_size(void* subMesh);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getLodFaceList_item", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getLodFaceList_item(void* subMesh, int index);


		/// <summary>
		/// Adds one assignment per call, with the vertex and bone given as int indices and the
		/// weight as a float.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_addBoneAssignment", CallingConvention = CallingConvention.Cdecl)]
		public static extern void addBoneAssignment(void* subMesh, int vertexIndex, int boneIndex, float weight);


		/// <summary>
		/// Returns a raw data pointer and a size through out parameters instead of a marshaled
		/// array, so the marshaler copies nothing and the caller reads the memory directly.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_getBoneAssignments", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getBoneAssignments(void* subMesh, out IntPtr data, out int size);


		[DllImport("OgreMain", EntryPoint = "OgreSubMesh_clearBoneAssignments", CallingConvention = CallingConvention.Cdecl)]
		public static extern void clearBoneAssignments(void* subMesh);
	}
}
