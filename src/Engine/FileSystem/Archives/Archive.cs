using System;

namespace Engine.FileSystem.Archives
{
	/// <summary>
	/// A file on disk that holds files of the virtual file system.
	/// </summary>
	public abstract class Archive
	{
		string fileName;

		protected Archive( string fileName )
		{
			this.fileName = fileName;
		}

		/// <summary>
		/// The real path of the archive file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		/// <summary>
		/// Whether the archive holds the file with this virtual path.
		/// </summary>
		public abstract bool Contains( string fileName );
	}
}
