// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): where
// the compressed images go.
using System;

namespace OgreInterop.DO
{
	internal sealed class OutputOptions
	{
		/// <summary>
		/// Called before the data of each image (one face and mipmap level) with its size in bytes.
		/// </summary>
		public delegate void BeginImageDelegate( int size, int width, int height, int depth, int face, int miplevel );

		/// <summary>
		/// Receives the output bytes; the buffer is valid during the call only.
		/// </summary>
		public delegate void WriteDataDelegate( IntPtr data, int size );

		internal bool outputHeader = true;
		internal BeginImageDelegate beginImage;
		internal WriteDataDelegate writeData;

		/// <summary>
		/// Whether a DDS file header (magic value and header) is written before the images.
		/// </summary>
		public void SetOutputHeader( bool outputHeader )
		{
			this.outputHeader = outputHeader;
		}

		public void SetOutputHandler( BeginImageDelegate beginImage, WriteDataDelegate writeData )
		{
			this.beginImage = beginImage;
			this.writeData = writeData;
		}

		public void Dispose()
		{
			beginImage = null;
			writeData = null;
		}
	}
}
