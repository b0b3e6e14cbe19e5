// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): the
// images to compress and how to make their mipmaps.
using System;
using System.Runtime.InteropServices;

namespace OgreInterop.DO
{
	internal sealed class InputOptions
	{
		internal TextureType textureType = TextureType.Texture2D;
		internal int width;
		internal int height;
		internal int depth;
		internal int faceCount;
		internal int mipmapCount;
		internal InputFormat inputFormat = InputFormat.BGRA_8UB;
		internal WrapMode wrapMode = WrapMode.Repeat;
		internal bool generateMipmaps = true;

		/// <summary>
		/// The given images in BGRA bytes, by face and then mipmap level; null where none was given.
		/// </summary>
		internal byte[][][] images;

		/// <summary>
		/// Sets the size of the texture; forgets the images given before.
		/// </summary>
		public void SetTextureLayout( TextureType type, int width, int height, int depth )
		{
			textureType = type;
			this.width = width;
			this.height = height;
			this.depth = depth;
			faceCount = 1;

			//levels down to 1x1
			mipmapCount = 1;
			int size = Math.Max( width, Math.Max( height, depth ) );
			while( size > 1 )
			{
				size /= 2;
				mipmapCount++;
			}

			images = new byte[ faceCount ][][];
			for( int face = 0; face < faceCount; face++ )
				images[ face ] = new byte[ mipmapCount ][];
		}

		internal static int GetMipmapExtent( int extent, int mipmap )
		{
			return Math.Max( 1, extent >> mipmap );
		}

		/// <summary>
		/// Copies the pixels of one face and mipmap level. Returns false when the level is not in
		/// the layout or its size is not the level's size.
		/// </summary>
		public bool SetMipmapData( IntPtr data, int width, int height, int depth, int face, int mipmap )
		{
			if( images == null || face < 0 || face >= faceCount || mipmap < 0 || mipmap >= mipmapCount )
				return false;
			if( width != GetMipmapExtent( this.width, mipmap ) || height != GetMipmapExtent( this.height, mipmap ) ||
				depth != GetMipmapExtent( this.depth, mipmap ) )
				return false;

			byte[] pixels = new byte[ width * height * depth * 4 ];
			Marshal.Copy( data, pixels, 0, pixels.Length );
			images[ face ][ mipmap ] = pixels;
			return true;
		}

		public void SetWrapMode( WrapMode wrapMode )
		{
			this.wrapMode = wrapMode;
		}

		public void SetFormat( InputFormat format )
		{
			inputFormat = format;
		}

		/// <summary>
		/// With generation on, every level down to 1x1 is written, made from the level above where
		/// none was given; with it off only the first level is written.
		/// </summary>
		public void SetMipmapGeneration( bool enabled )
		{
			generateMipmaps = enabled;
		}

		public void Dispose()
		{
			images = null;
		}
	}
}
