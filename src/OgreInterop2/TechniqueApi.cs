/*
 * Declares P/Invoke entry points for a native material technique: reading and renaming it, setting
 * its scheme, asking whether it is supported, and listing, creating and removing its passes.
 * Passes are addressed by index alongside getNumPasses, and getPass and createPass return raw
 * native pass pointers.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using Engine.Utils;
using Engine.MathEx;
using Engine.Renderer;
using Engine.FileSystem;

#pragma warning disable 1591

namespace OgreInterop2
{
	internal unsafe struct TechniqueApi
	{
		[DllImport("OgreMain", EntryPoint = "OgreTechnique_getName", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getName(void* self);

		/// <summary>
		/// No MarshalAs is given, so the name uses the DllImport default string marshaling, unlike
		/// the LPWStr parameters declared for billboard chains and texture units.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTechnique_setName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setName(void* self, string name);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_getNumPasses", CallingConvention = CallingConvention.Cdecl)]
		public static extern int getNumPasses(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_getPass", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* getPass(void* self, int index);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_createPass", CallingConvention = CallingConvention.Cdecl)]
		public static extern void* createPass(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_removePass", CallingConvention = CallingConvention.Cdecl)]
		public static extern void removePass(void* self, int index);

		/// <summary>
		/// Marshaled as one byte to match a native bool rather than a four-byte BOOL.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreTechnique_isSupported", CallingConvention = CallingConvention.Cdecl)]
		[return: MarshalAs(UnmanagedType.U1)]
		public static extern bool isSupported(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_getSchemeName", CallingConvention = CallingConvention.Cdecl)]
		public static extern IntPtr getSchemeName(void* self);

		[DllImport("OgreMain", EntryPoint = "OgreTechnique_setSchemeName", CallingConvention = CallingConvention.Cdecl)]
		public static extern void setSchemeName(void* self, string name);
	};
}
