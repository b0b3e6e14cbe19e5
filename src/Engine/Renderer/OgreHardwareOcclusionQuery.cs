/*
 * Imports the native occlusion-query calls, where begin and end bracket the rendering being tested
 * and the fragment count is read afterwards.
 */
using System.Runtime.InteropServices;

namespace Engine.Renderer
{
	internal struct OgreHardwareOcclusionQuery
	{
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareOcclusionQuery_beginOcclusionQuery")]
		public static unsafe extern void beginOcclusionQuery( void* _this );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareOcclusionQuery_endOcclusionQuery")]
		public static unsafe extern void endOcclusionQuery( void* _this );

		/// <summary>
		/// Returns the visible fragment count through numOfFragments. Polling isStillOutstanding
		/// first lets a caller avoid waiting on a query that has not finished.
		/// </summary>
		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareOcclusionQuery_pullOcclusionQuery")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool pullOcclusionQuery( void* _this,
			out uint numOfFragments );

		[DllImport("OgreMain", CallingConvention = CallingConvention.Cdecl,
			EntryPoint="OgreHardwareOcclusionQuery_isStillOutstanding")]
		[return: MarshalAs(UnmanagedType.U1)]
		public static unsafe extern bool isStillOutstanding( void* _this );
	}
}
