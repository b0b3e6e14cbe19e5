/*
 * Manages a native index data object by pointer. New creates it, the getters and setters read or
 * replace its index buffer pointer, start and count, and Delete releases it. Start and count are
 * 32-bit ints, so values above int.MaxValue cannot be passed.
 */
using System.Runtime.InteropServices;
namespace OgreInterop {
	internal unsafe struct IndexDataInterop {
		/// <summary>
		/// The result is the handle every other call in this struct takes.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreIndexData_New", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* New(void* reserved);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern void Delete(void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_getIndexBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getIndexBuffer(void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_setIndexBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setIndexBuffer(void* indexData, void* buffer);


		/// <summary>
		/// Takes no buffer argument, unlike setIndexBuffer.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreIndexData_resetIndexBuffer", CallingConvention = CallingConvention.Cdecl)]
		public static extern void resetIndexBuffer(void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_getIndexStart", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getIndexStart(void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_setIndexStart", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setIndexStart(void* indexData, int start);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_getIndexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getIndexCount(void* indexData);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_setIndexCount", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setIndexCount(void* indexData, int count);


		[DllImport("OgreMain", EntryPoint = "OgreIndexData_optimiseVertexCacheTriList", CallingConvention = CallingConvention.Cdecl)]
		public static extern void optimiseVertexCacheTriList(void* indexData);


		/// <summary>
		/// copyData crosses as a one-byte bool, and the clone comes back as a pointer separate from
		/// the input.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreIndexData_clone", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* clone(void* indexData, [MarshalAs(UnmanagedType.U1)] bool copyData);
	}
}
