using System;
using System.IO;

namespace Engine.FileSystem
{
	/// <summary>
	/// Maps the engine's virtual paths to files on disk. A virtual path is relative to the data
	/// directory (ResourceDirectoryPath), uses '\' or '/' between names and, as on the file system the
	/// data was made on, ignores the case of letters: a name that does not exist as written is
	/// matched against the names in its directory regardless of case. A rooted path is a real path
	/// and is taken as it is.
	/// </summary>
	public static class VirtualFileSystem
	{
		static string resourceDirectoryPath;
		static bool deployed;

		/// <summary>
		/// The directory of the running program.
		/// </summary>
		public static string ExecutableDirectoryPath
		{
			get { return AppDomain.CurrentDomain.BaseDirectory.TrimEnd( Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar ); }
		}

		/// <summary>
		/// The data directory that virtual paths are relative to. Until the program sets it, the
		/// directory of the running program.
		/// </summary>
		public static string ResourceDirectoryPath
		{
			get
			{
				if( resourceDirectoryPath == null )
					return ExecutableDirectoryPath;
				return resourceDirectoryPath;
			}
			set
			{
				resourceDirectoryPath = value != null ? Path.GetFullPath( value ).TrimEnd( Path.DirectorySeparatorChar,
					Path.AltDirectorySeparatorChar ) : null;
			}
		}

		/// <summary>
		/// Whether the data is a deployed copy: resources are used as they are and not updated
		/// from their source files.
		/// </summary>
		public static bool Deployed
		{
			get { return deployed; }
			set { deployed = value; }
		}

		static string ToSystemSeparators( string path )
		{
			return path.Replace( '\\', Path.DirectorySeparatorChar ).Replace( '/', Path.DirectorySeparatorChar );
		}

		//the entry of the directory with this name, ignoring case, or null
		static string FindEntryIgnoreCase( string directory, string name )
		{
			if( !Directory.Exists( directory ) )
				return null;
			foreach( string entry in Directory.GetFileSystemEntries( directory ) )
			{
				if( string.Equals( Path.GetFileName( entry ), name, StringComparison.OrdinalIgnoreCase ) )
					return entry;
			}
			return null;
		}

		public static string GetRealPathByVirtual( string virtualPath )
		{
			string path = ToSystemSeparators( virtualPath );
			if( Path.IsPathRooted( path ) )
				return path;

			string result = ResourceDirectoryPath;
			bool found = true;
			foreach( string name in path.Split( new char[] { Path.DirectorySeparatorChar }, StringSplitOptions.RemoveEmptyEntries ) )
			{
				string entry = Path.Combine( result, name );
				if( found && name != "." && name != ".." && !File.Exists( entry ) && !Directory.Exists( entry ) )
				{
					string match = FindEntryIgnoreCase( result, name );
					if( match != null )
						entry = match;
					else
						found = false;
				}
				result = entry;
			}
			return result;
		}

		/// <summary>
		/// Returns the virtual path of a file in the data directory, with '\' between names. A path
		/// outside the data directory is returned as a full real path.
		/// </summary>
		public static string GetVirtualPathByReal( string realPath )
		{
			string fullPath = Path.GetFullPath( realPath );
			string directory = ResourceDirectoryPath + Path.DirectorySeparatorChar;
			StringComparison comparison = Path.DirectorySeparatorChar == '\\' ? StringComparison.OrdinalIgnoreCase :
				StringComparison.Ordinal;
			if( !fullPath.StartsWith( directory, comparison ) )
				return fullPath;
			return fullPath.Substring( directory.Length ).Replace( Path.DirectorySeparatorChar, '\\' );
		}
	}
}
