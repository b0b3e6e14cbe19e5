using System;
using System.IO;
using Engine.FileSystem;

namespace Engine.Utils
{
	public static class TextBlockUtils
	{
		/// <summary>
		/// Reads and parses a text block file of the virtual file system. Returns the root block, or
		/// null with the reason in error.
		/// </summary>
		public static TextBlock LoadFromVirtualFile( string path, out string error )
		{
			if( !VirtualFile.Exists( path ) )
			{
				error = string.Format( "File not found \"{0}\".", path );
				return null;
			}

			string text;
			try
			{
				using( Stream stream = VirtualFile.Open( path ) )
				{
					using( StreamReader reader = new StreamReader( stream ) )
						text = reader.ReadToEnd();
				}
			}
			catch( Exception e )
			{
				error = string.Format( "Reading file \"{0}\" failed ({1}).", path, e.Message );
				return null;
			}

			string parseError;
			TextBlock block = TextBlock.Parse( text, out parseError );
			if( block == null )
			{
				error = string.Format( "Parsing file \"{0}\" failed ({1}).", path, parseError );
				return null;
			}

			error = null;
			return block;
		}

		/// <summary>
		/// Reads and parses a text block file of the virtual file system. On failure logs a warning
		/// and returns null.
		/// </summary>
		public static TextBlock LoadFromVirtualFile( string path )
		{
			string error;
			TextBlock block = LoadFromVirtualFile( path, out error );
			if( block == null )
				Log.Warning( error );
			return block;
		}
	}
}
