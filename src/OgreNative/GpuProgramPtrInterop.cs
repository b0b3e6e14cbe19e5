/*
 * Declares raw P/Invoke entry points into OgreNativeWrapper.dll, all using the Cdecl convention,
 * for working with a native GPU program handle. Every method takes that handle as the opaque
 * pointer p0, so callers must hold a pointer obtained from native code and keep it valid across
 * calls. Text comes back as unmanaged pointers that the caller converts itself, while text going
 * in is marshaled by the runtime. Boolean results are read as single bytes, and the program type
 * crosses the boundary as a plain enum value.
 */
#pragma warning disable 1591

namespace OgreNative
{
	/// <summary>
	/// A shared compiled GPU program.
	/// </summary>
	internal struct GpuProgramPtrInterop
	{
		/// <summary>
		/// Returns another raw native pointer derived from p0. The managed side treats it as opaque
		/// and does not wrap or free it.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_castToStringInterface", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void* CastToStringInterface(
			void* p0);

		/// <summary>
		/// Releases the native object behind p0, so p0 should be passed here only once and to no
		/// other entry point afterwards.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_Delete", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void Delete(
			void* p0);

		/// <summary>
		/// Declared as IntPtr rather than string so the marshaler does not try to free the returned
		/// buffer with CoTaskMemFree. The caller converts it, for example with
		/// Marshal.PtrToStringAnsi.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getName", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetName(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getOrigin", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetOrigin(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetSource(
			void* p0);

		/// <summary>
		/// With no CharSet given, p1 is marshaled as a null-terminated ANSI copy that lives only
		/// for the duration of the call. A null string arrives as a null pointer.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_setSource", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void SetSource(
			void* p0,
			string p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getSourceFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetSourceFile(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_setSourceFile", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void SetSourceFile(
			void* p0,
			string p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getSyntaxCode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetSyntaxCode(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_setSyntaxCode", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void SetSyntaxCode(
			void* p0,
			string p1);

		/// <summary>
		/// U1 makes the runtime read a one-byte C++ bool. The default four-byte BOOL marshaling
		/// would also read three bytes the native side never set.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_touch", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		unsafe public extern static bool Touch(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getLanguage", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static System.IntPtr GetLanguage(
			void* p0);

		/// <summary>
		/// The enum crosses the boundary as its underlying integer, so its size and values must
		/// match the native enum exactly.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static Engine.Renderer.GpuProgramType GetGpuProgramType(
			void* p0);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_setType", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void SetGpuProgramType(
			void* p0,
			Engine.Renderer.GpuProgramType p1);

		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_hasCompileError", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		[return: System.Runtime.InteropServices.MarshalAs(System.Runtime.InteropServices.UnmanagedType.U1)]
		unsafe public extern static bool HasCompileError(
			void* p0);

		/// <summary>
		/// Returns an unwrapped native pointer that shares nothing with p0's lifetime management on
		/// this side.
		/// </summary>
		[System.Runtime.InteropServices.DllImport("OgreNativeWrapper.dll", EntryPoint = "OgreGpuProgramPtr_getDefaultParameters", CallingConvention = System.Runtime.InteropServices.CallingConvention.Cdecl)]
		unsafe public extern static void* GetDefaultParameters(
			void* p0);
	}
}
