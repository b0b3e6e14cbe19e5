/*
 * Binds a native index-data object that New creates through the root and Delete frees. The other
 * calls attach or clear its index buffer and choose which range of that buffer is used. They also
 * reorder triangle indices for the vertex cache and clone the object.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreIndexData
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_New")]
		public static unsafe extern void* New( void* root );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_Delete")]
		public static unsafe extern void Delete( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_getIndexBuffer")]
		public static unsafe extern void* getIndexBuffer( void* _this );
		
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_setIndexBuffer")]
		public static unsafe extern void setIndexBuffer( void* _this, void* value );

		/// <summary>
		/// Takes no buffer argument, so it clears the reference instead of replacing it.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_resetIndexBuffer")]
		public static unsafe extern void resetIndexBuffer( void* _this );

		/// <summary>
		/// Start and count together select the index range in use. For example, start 6 with count
		/// 12 uses indices 6 through 17 of the buffer.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_getIndexStart")]
		public static unsafe extern int getIndexStart( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_setIndexStart")]
		public static unsafe extern void setIndexStart( void* _this, int value );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_getIndexCount")]
		public static unsafe extern int getIndexCount( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_setIndexCount")]
		public static unsafe extern void setIndexCount( void* _this, int value );

		/// <summary>
		/// Treats the indices as a triangle list, so call it only on data laid out as three indices
		/// per triangle.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_optimiseVertexCacheTriList")]
		public static unsafe extern void optimiseVertexCacheTriList(
			void* _this );

		/// <summary>
		/// copyData decides whether the clone gets its own copy of the buffer contents or refers to
		/// the same buffer.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreIndexData_clone")]
		public static unsafe extern void* clone( void* _this,
			[MarshalAs(UnmanagedType.U1)]bool copyData );
	}
}
