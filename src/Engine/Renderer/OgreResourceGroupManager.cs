/*
 * Declares the native calls that register resource locations and initialise all resource groups,
 * both made against the root pointer.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreResourceGroupManager
	{
		/// <summary>
		/// Any error comes back as a raw pointer in error, which the caller checks and marshals
		/// itself.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreResourceGroupManager_initialiseAllResourceGroups", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void initialiseAllResourceGroups(
			void* root,
			out IntPtr error);

		/// <summary>
		/// name and locType go as ANSI strings by default, and recursive goes as a one-byte bool.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreResourceGroupManager_addResourceLocation", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void addResourceLocation(
			void* root,
			string name,
			string locType,
			[MarshalAs(UnmanagedType.U1)] bool recursive);
	}
}
