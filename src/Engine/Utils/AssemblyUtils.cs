using System;
using System.IO;
using System.Reflection;
using Engine.FileSystem;

namespace Engine.Utils
{
	public static class AssemblyUtils
	{
		/// <summary>
		/// Loads an assembly file from the real file system; a relative path is relative to the
		/// directory of the running program.
		/// </summary>
		public static Assembly LoadAssemblyByRealFileName( string fileName )
		{
			string path = fileName;
			if( !Path.IsPathRooted( path ) )
				path = Path.Combine( VirtualFileSystem.ExecutableDirectoryPath, path );
			return Assembly.LoadFrom( path );
		}
	}
}
