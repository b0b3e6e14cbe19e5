/*
 * Holds the native library name and calling convention shared by the interop declarations.
 */
using System.Runtime.InteropServices;

namespace OgreInterop2
{
	internal struct NativeLibrary
	{
		/// <summary>
		/// Declared as const because DllImport attribute arguments must be compile-time constants.
		/// </summary>
		public const string library = "OgreMain";
		public const CallingConvention convention = CallingConvention.Cdecl;
	}
}
