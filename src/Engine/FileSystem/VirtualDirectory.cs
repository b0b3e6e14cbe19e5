using System;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace Engine.FileSystem
{
	/// <summary>
	/// Directories of the virtual file system, named by virtual paths (see VirtualFileSystem).
	/// </summary>
	public static class VirtualDirectory
	{
		/// <summary>
		/// Returns the virtual paths of the files in the directory whose names match the pattern
		/// ('*' any characters, '?' one character), ignoring the case of letters.
		/// </summary>
		public static string[] GetFiles( string path, string searchPattern, SearchOption searchOption )
		{
			string realPath = VirtualFileSystem.GetRealPathByVirtual( path );

			Regex regex = new Regex( "^" + Regex.Escape( searchPattern ).Replace( @"\*", ".*" ).Replace( @"\?", "." ) + "$",
				RegexOptions.IgnoreCase | RegexOptions.CultureInvariant );

			List<string> result = new List<string>();
			foreach( string file in Directory.GetFiles( realPath, "*", searchOption ) )
			{
				if( regex.IsMatch( Path.GetFileName( file ) ) )
					result.Add( VirtualFileSystem.GetVirtualPathByReal( file ) );
			}
			return result.ToArray();
		}
	}
}
