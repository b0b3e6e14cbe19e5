using System;
using System.IO;

namespace Engine.FileSystem
{
	/// <summary>
	/// Files of the virtual file system, named by virtual paths (see VirtualFileSystem).
	/// </summary>
	public static class VirtualFile
	{
		public static bool Exists( string path )
		{
			return File.Exists( VirtualFileSystem.GetRealPathByVirtual( path ) );
		}

		/// <summary>
		/// Opens the file for reading. Throws FileNotFoundException when it does not exist.
		/// </summary>
		public static VirtualFileStream Open( string path )
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual( path );
			return new VirtualFileStream( new FileStream( realPath, FileMode.Open, FileAccess.Read, FileShare.Read ) );
		}
	}
}
