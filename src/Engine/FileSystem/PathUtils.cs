using System;

namespace Engine.FileSystem
{
	public static class PathUtils
	{
		/// <summary>
		/// Writes the path with '\' between names, the separator of virtual paths.
		/// </summary>
		public static string NormalizeSlashes( string path )
		{
			return path.Replace( '/', '\\' );
		}
	}
}
