using System;
using System.Collections.Generic;
using Engine.FileSystem.Archives;

namespace Engine.FileSystem
{
	/// <summary>
	/// Keeps the archives mounted into the virtual file system and tells which of them holds a
	/// virtual file.
	/// </summary>
	/// <remarks>
	/// Nothing in this library mounts an archive: its data directory holds plain files, so
	/// GetFileInfo finds no file in an archive.
	/// </remarks>
	public sealed class ArchiveManager
	{
		static ArchiveManager instance = new ArchiveManager();

		List<Archive> archives = new List<Archive>();

		public struct FileInfo
		{
			Archive archive;
			string fileName;

			public FileInfo( Archive archive, string fileName )
			{
				this.archive = archive;
				this.fileName = fileName;
			}

			/// <summary>
			/// The archive that holds the file.
			/// </summary>
			public Archive Archive
			{
				get { return archive; }
			}

			/// <summary>
			/// The virtual path of the file.
			/// </summary>
			public string FileName
			{
				get { return fileName; }
			}
		}

		ArchiveManager()
		{
		}

		public static ArchiveManager Instance
		{
			get { return instance; }
		}

		/// <summary>
		/// Looks for the file in the mounted archives; returns false when none holds it.
		/// </summary>
		public bool GetFileInfo( string fileName, ref FileInfo info )
		{
			foreach( Archive archive in archives )
			{
				if( archive.Contains( fileName ) )
				{
					info = new FileInfo( archive, fileName );
					return true;
				}
			}
			return false;
		}
	}
}
