/*
 * Binds, through P/Invoke with the cdecl convention, functions of the native engine library that
 * act on an index-buffer shared-pointer handle passed as an untyped pointer. Every method is
 * static and unsafe, so callers need an unsafe context and must keep the handle valid for the
 * call.
 */
namespace OgreIndexBufferInterop
{
	internal struct HardwareIndexBufferNative
	{
		[System.Runtime.InteropServices.DllImport("OgreMain.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OgreHardwareIndexBufferSharedPtr_castToHardwareBuffer")]
		public static extern unsafe void* CastToHardwareBuffer(void* p0);
		[System.Runtime.InteropServices.DllImport("OgreMain.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OgreHardwareIndexBufferSharedPtr_Delete")]
		public static extern unsafe void Delete(void* p0);
		/// <summary>
		/// The native index-type value is marshalled directly as the managed IndexType enum, so
		/// both must use the same numbering.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreMain.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getType")]
		public static extern unsafe Engine.Renderer.HardwareIndexBuffer.IndexType GetIndexType(void* p0);
		[System.Runtime.InteropServices.DllImport("OgreMain.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getNumIndexes")]
		public static extern unsafe int GetNumIndexes(void* p0);
		[System.Runtime.InteropServices.DllImport("OgreMain.dll", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl, EntryPoint = "OgreHardwareIndexBufferSharedPtr_getIndexSize")]
		public static extern unsafe int GetIndexSize(void* p0);
	}
}
