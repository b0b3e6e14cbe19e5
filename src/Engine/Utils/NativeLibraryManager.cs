using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Engine.FileSystem;

namespace Engine.Utils
{
	/// <summary>
	/// Loads native libraries ahead of the first call into them, so that the libraries they depend on
	/// are found: the library is looked for in the directory of the running program, then by the
	/// system's own search.
	/// </summary>
	public static class NativeLibraryManager
	{
		static Set<string> loadedLibraries = new Set<string>();

		const int RTLD_NOW = 2;
		const int RTLD_GLOBAL = 0x100;

		[DllImport( "libdl.so.2" )]
		static extern IntPtr dlopen( string fileName, int flags );

		[DllImport( "libdl.so.2" )]
		static extern IntPtr dlerror();

		[DllImport( "kernel32", CharSet = CharSet.Unicode, SetLastError = true )]
		static extern IntPtr LoadLibrary( string fileName );

		static bool IsWindows
		{
			get { return Path.DirectorySeparatorChar == '\\'; }
		}

		/// <summary>
		/// Loads the library by its base name ("OgreMain" for OgreMain.dll or libOgreMain.so). A library
		/// that cannot be loaded is reported through Log.Fatal.
		/// </summary>
		public static void PreLoadLibrary( string baseName )
		{
			lock( loadedLibraries )
			{
				if( loadedLibraries.Contains( baseName ) )
					return;

				string fileName = IsWindows ? baseName + ".dll" : "lib" + baseName + ".so";
				string path = Path.Combine( VirtualFileSystem.ExecutableDirectoryPath, fileName );
				if( !File.Exists( path ) )
					path = fileName;

				IntPtr handle;
				string error;
				if( IsWindows )
				{
					handle = LoadLibrary( path );
					error = "error " + Marshal.GetLastWin32Error().ToString();
				}
				else
				{
					handle = dlopen( path, RTLD_NOW | RTLD_GLOBAL );
					error = handle == IntPtr.Zero ? Marshal.PtrToStringAnsi( dlerror() ) : null;
				}

				if( handle == IntPtr.Zero )
				{
					Log.Fatal( "NativeLibraryManager: PreLoadLibrary: Loading native library \"{0}\" failed ({1}).", path, error );
					return;
				}

				loadedLibraries.Add( baseName );
			}
		}
	}
}
