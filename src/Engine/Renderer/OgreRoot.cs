/*
 * Declares the native root lifecycle and engine-wide calls. New creates a root from a native
 * libraries directory, and the returned pointer is the root argument for plugin loading,
 * initialise, render window and scene manager creation, frame rendering and the settings calls.
 * Delete takes that pointer back. Several calls report failure through an out IntPtr error rather
 * than a return value. getOgreVersion needs no root at all.
 */
using System;
using System.Runtime;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using Engine.MathEx;

namespace Engine.Renderer
{
	internal struct OgreRoot
	{
		/// <summary>
		/// The directory travels as UTF-16 because of LPWStr. The returned void* is the root
		/// argument of the later calls.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_New", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* New(
			[MarshalAs( UnmanagedType.LPWStr )] string nativeLibrariesDirectory );

		[DllImport("OgreMain", EntryPoint = "OgreRoot_Delete", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void Delete(
			void* root);

		/// <summary>
		/// A render target pointer is passed with its own one-byte flag. The bool result and the
		/// error pointer are separate outputs, so a caller reads both.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_renderOneFrame", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		public static extern unsafe bool renderOneFrame(
			void* root,
			void* renderTargetForUpdate,
			[MarshalAs( UnmanagedType.U1 )]
			bool renderTargetForUpdateNewFrame,
			out IntPtr error);

		/// <summary>
		/// Needs no root pointer and is declared without unsafe because it takes no raw pointers.
		/// The version name comes back as an IntPtr for the caller to marshal.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRoot_getOgreVersion", CallingConvention = CallingConvention.Cdecl)]
		public static extern void getOgreVersion(
			out int major,
			out int minor,
			out int patch,
			out IntPtr versionName);

		/// <summary>
		/// The returned sequence pointer is what OgreRenderQueueInvocationSequence.add takes as
		/// _this. name goes as an ANSI string.
		/// </summary>
		[DllImport( "OgreMain", EntryPoint = "OgreRoot_createRenderQueueInvocationSequence", CallingConvention = CallingConvention.Cdecl )]
		public static extern unsafe void* createRenderQueueInvocationSequence(
			void* root,
			string name );

		[DllImport("OgreMain", EntryPoint = "OgreRoot_initialise", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void initialise(
			void* root);

		[DllImport("OgreMain", EntryPoint = "OgreRoot_createSceneManager", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* createSceneManager(
			void* root,
			string typeName);

		/// <summary>
		/// Unlike createSceneManager, this takes only the scene manager pointer and no root.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRoot_destroySceneManager", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void destroySceneManager(
			void* sceneManager);

		/// <summary>
		/// pluginName is an ANSI string, and any failure arrives through error.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRoot_loadPlugin", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void loadPlugin(
			void* root,
			string pluginName,
			out IntPtr error);

		/// <summary>
		/// The window name is UTF-16 while fullScreen is one byte. _params is an untyped native
		/// pointer, and the new window's pointer is returned alongside error.
		/// </summary>
		[DllImport("OgreMain", EntryPoint = "OgreRoot_createRenderWindow", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void* createRenderWindow(
			void* root,
			[MarshalAs(UnmanagedType.LPWStr)] string name,
			int width,
			int height,
			[MarshalAs(UnmanagedType.U1)] bool fullScreen,
			void* _params,
			out IntPtr error);

		[DllImport("OgreMain", EntryPoint = "OgreRoot_setTimerMilliseconds", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setTimerMilliseconds(
			void* root,
			uint value);

		[DllImport("OgreMain", EntryPoint = "OgreRoot_setFixDirect3DSynchronizationIssueInWindowedModeOnRadeon", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setFixDirect3DSynchronizationIssueInWindowedModeOnRadeon(
			void* root,
			[MarshalAs(UnmanagedType.U1)] bool value);

		[DllImport("OgreMain", EntryPoint = "OgreRoot_setActive", CallingConvention = CallingConvention.Cdecl)]
		public static extern unsafe void setActive(
			void* root);



        /// <summary>
        /// renderingDeviceName goes as an ANSI string and renderingDeviceIndex as a plain int.
        /// </summary>
        [DllImport( "OgreMain", EntryPoint = "OgreRoot_setRenderingDevice", CallingConvention = CallingConvention.Cdecl )]
        public static extern unsafe void setRenderingDevice(
            void* root, string renderingDeviceName, int renderingDeviceIndex );

	}
}
