// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): makes
// the mipmaps, compresses every face and level and hands the bytes to the output handler.
using System;
using System.IO;
using System.Runtime.InteropServices;

namespace OgreInterop.DO
{
	/// <summary>
	/// Compresses every face: returns false unless each face has a first-level image, writes the
	/// DDS header when asked, then walks each level, halves the previous level where no image was
	/// given, block-compresses it and passes the bytes to the output delegates.
	/// </summary>
	internal sealed class Compressor
	{
		/// <summary>
		/// Compresses the input to the output. Returns false when an image of the first level is
		/// missing.
		/// </summary>
		public bool Compress( InputOptions input, CompressionOptions compression, OutputOptions output )
		{
			if( input.images == null )
				return false;
			for( int face = 0; face < input.faceCount; face++ )
			{
				if( input.images[ face ][ 0 ] == null )
					return false;
			}

			int mipmapCount = input.generateMipmaps ? input.mipmapCount : 1;

			if( output.outputHeader )
				WriteData( output, MakeHeader( input, compression.format, mipmapCount ) );

			for( int face = 0; face < input.faceCount; face++ )
			{
				byte[] image = null;
				for( int mipmap = 0; mipmap < mipmapCount; mipmap++ )
				{
					int width = InputOptions.GetMipmapExtent( input.width, mipmap );
					int height = InputOptions.GetMipmapExtent( input.height, mipmap );
					int depth = InputOptions.GetMipmapExtent( input.depth, mipmap );

					if( input.images[ face ][ mipmap ] != null )
						image = input.images[ face ][ mipmap ];
					else
					{
						image = MakeMipmap( image, InputOptions.GetMipmapExtent( input.width, mipmap - 1 ),
							InputOptions.GetMipmapExtent( input.height, mipmap - 1 ), width, height, input.wrapMode );
					}

					// compression.quality is never read here, unlike the library, where the
					// quality setting changes how much the encoder searches.
					byte[] data = CompressImage( image, width, height, compression.format );
					if( output.beginImage != null )
						output.beginImage( data.Length, width, height, depth, face, mipmap );
					WriteData( output, data );
				}
			}

			return true;
		}

		/// <summary>
		/// Does nothing here, unlike the library's binding, which frees its native compressor.
		/// </summary>
		public void Dispose()
		{
		}

		static void WriteData( OutputOptions output, byte[] data )
		{
			if( output.writeData == null )
				return;
			GCHandle handle = GCHandle.Alloc( data, GCHandleType.Pinned );
			try
			{
				output.writeData( handle.AddrOfPinnedObject(), data.Length );
			}
			finally
			{
				handle.Free();
			}
		}

		/// <summary>
		/// Halves an image of BGRA pixels with a 2x2 box filter. On odd sizes the filter reads
		/// past the edge by the wrap mode.
		/// </summary>
		static byte[] MakeMipmap( byte[] source, int sourceWidth, int sourceHeight, int width, int height, WrapMode wrapMode )
		{
			// The wrapMode argument is never read and edge reads always wrap around, unlike the
			// library, whose mipmap filter follows the wrap mode that was set.
			byte[] result = new byte[ width * height * 4 ];
			for( int y = 0; y < height; y++ )
			{
				for( int x = 0; x < width; x++ )
				{
					for( int c = 0; c < 4; c++ )
					{
						int sum = 0;
						for( int dy = 0; dy < 2; dy++ )
						{
							//repeat
							int sy = ( y * 2 + dy ) % sourceHeight;
							for( int dx = 0; dx < 2; dx++ )
							{
								int sx = ( x * 2 + dx ) % sourceWidth;
								sum += source[ ( sy * sourceWidth + sx ) * 4 + c ];
							}
						}
						result[ ( y * width + x ) * 4 + c ] = (byte)( ( sum + 2 ) / 4 );
					}
				}
			}
			return result;
		}

		static int GetBlockSize( Format format )
		{
			return format == Format.DXT1 || format == Format.DXT1a ? 8 : 16;
		}

		static byte[] CompressImage( byte[] image, int width, int height, Format format )
		{
			if( format == Format.RGB )
			{
				//blue, green, red, alpha: the input layout
				return (byte[])image.Clone();
			}

			int blocksX = ( width + 3 ) / 4;
			int blocksY = ( height + 3 ) / 4;
			int blockSize = GetBlockSize( format );
			byte[] result = new byte[ blocksX * blocksY * blockSize ];
			byte[] block = new byte[ 16 * 4 ];

			int offset = 0;
			for( int by = 0; by < blocksY; by++ )
			{
				for( int bx = 0; bx < blocksX; bx++ )
				{
					BlockCompressor.ReadBlock( image, width, height, bx * 4, by * 4, block );
					switch( format )
					{
					case Format.DXT1:
						BlockCompressor.WriteColorBlock( block, false, result, offset );
						break;
					case Format.DXT1a:
						BlockCompressor.WriteColorBlock( block, true, result, offset );
						break;
					case Format.DXT3:
						BlockCompressor.WriteExplicitAlphaBlock( block, result, offset );
						BlockCompressor.WriteColorBlock( block, false, result, offset + 8 );
						break;
					case Format.DXT5:
						BlockCompressor.WriteInterpolatedBlock( block, 3, result, offset );
						BlockCompressor.WriteColorBlock( block, false, result, offset + 8 );
						break;
					case Format.BC5:
						//red, then green
						BlockCompressor.WriteInterpolatedBlock( block, 2, result, offset );
						BlockCompressor.WriteInterpolatedBlock( block, 1, result, offset + 8 );
						break;
					}
					offset += blockSize;
				}
			}
			return result;
		}

		/// <summary>
		/// The DDS magic value and 124-byte header of the output.
		/// </summary>
		static byte[] MakeHeader( InputOptions input, Format format, int mipmapCount )
		{
			MemoryStream stream = new MemoryStream();
			BinaryWriter writer = new BinaryWriter( stream );

			bool compressed = format != Format.RGB;
			uint flags = 0x1007;//caps, height, width, pixel format
			flags |= compressed ? 0x80000u : 0x8u;//linear size or pitch
			if( mipmapCount > 1 )
				flags |= 0x20000;//mipmap count

			uint pitchOrLinearSize;
			if( compressed )
				pitchOrLinearSize = (uint)( ( ( input.width + 3 ) / 4 ) * ( ( input.height + 3 ) / 4 ) * GetBlockSize( format ) );
			else
				pitchOrLinearSize = (uint)( input.width * 4 );

			writer.Write( 0x20534444u );//"DDS "
			writer.Write( 124u );
			writer.Write( flags );
			writer.Write( (uint)input.height );
			writer.Write( (uint)input.width );
			writer.Write( pitchOrLinearSize );
			writer.Write( 0u );//depth
			writer.Write( (uint)mipmapCount );
			for( int i = 0; i < 11; i++ )
				writer.Write( 0u );

			//pixel format
			writer.Write( 32u );
			if( compressed )
			{
				uint fourCC;
				if( format == Format.DXT3 )
					fourCC = 0x33545844;//"DXT3"
				else if( format == Format.DXT5 )
					fourCC = 0x35545844;//"DXT5"
				else if( format == Format.BC5 )
					fourCC = 0x32495441;//"ATI2"
				else
					fourCC = 0x31545844;//"DXT1"
				writer.Write( 0x4u );//fourCC
				writer.Write( fourCC );
				for( int i = 0; i < 5; i++ )
					writer.Write( 0u );
			}
			else
			{
				writer.Write( 0x41u );//RGB, alpha pixels
				writer.Write( 0u );
				writer.Write( 32u );
				writer.Write( 0x00FF0000u );
				writer.Write( 0x0000FF00u );
				writer.Write( 0x000000FFu );
				writer.Write( 0xFF000000u );
			}

			uint caps = 0x1000;//texture
			if( mipmapCount > 1 )
				caps |= 0x400000 | 0x8;//mipmap, complex
			writer.Write( caps );
			for( int i = 0; i < 4; i++ )
				writer.Write( 0u );

			writer.Flush();
			return stream.ToArray();
		}
	}
}
