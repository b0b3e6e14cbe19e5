/*
 * Converts RGBA pixel bytes into a DDSImage by driving a texture compressor. Init creates the
 * single manager, whose Start builds compressor and option objects that are reused across calls;
 * Shutdown disposes them. Generate reorders the pixels to BGRA, chooses the output format and runs
 * Compress. Compress calls BeginImageCallback once per produced image and WriteDataCallback with
 * that image's bytes. Both callbacks are static and collect into static fields, so a Generate call
 * owns those fields from setup until the finished image is taken.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Engine.MathEx;

namespace Engine.Renderer.DDSFormat
{
	/// <summary>
	/// Represents the singleton managers of the structure of DDS image.
	/// </summary>
	public class DDSImageManager
	{
		static DDSImageManager instance;

		/// <summary>
		/// One surface per produced image, in output order. currentOffset is the write position
		/// inside the last one and is reset at each image start.
		/// </summary>
		static List<DDSImage.Surface> createdSurfaces;
		static int currentOffset;

		InputOptions inputOptions;
		OutputOptions outputOptions;
		CompressionOptions compressionOptions;
		Compressor compressor;

		/// <summary>
		/// Creates an instance of the class.
		/// </summary>
		public DDSImageManager()
		{

		}

		/// <summary>
		/// Is perfoments initilazing.
		/// </summary>
		public static void Init()
		{
			if( instance != null )
				Log.Fatal( "DDSImageManager: Init: Instance are already created." );
			instance = new DDSImageManager();
			instance.Start();
		}

		/// <summary>
		/// Is performed stopping.
		/// </summary>
		public static void Shutdown()
		{
			if( instance != null )
			{
				instance.Stop();
				instance = null;
			}
		}

		/// <summary>
		/// Gets the singleton instance.
		/// </summary>
		public static DDSImageManager Instance
		{
			get { return instance; }
		}

		void Start()
		{
			compressor = new Compressor();

			inputOptions = new InputOptions();
			compressionOptions = new CompressionOptions();
			outputOptions = new OutputOptions();
		}

		void Stop()
		{
			inputOptions.Dispose();
			compressionOptions.Dispose();
			outputOptions.Dispose();
			compressor.Dispose();
		}

		/// <summary>
		/// size is the byte count of the coming image. With mipmaps a 4x4 texture produces three
		/// calls, for 4x4, 2x2 and 1x1, each opening a new surface.
		/// </summary>
		static void BeginImageCallback( int size, int width, int height, int depth, int face, int miplevel )
		{
			var surface = new DDSImage.Surface();
			surface.Size = new Vec2I( width, height );
			surface.Blocks = new byte[ size ];
			createdSurfaces.Add( surface );

			currentOffset = 0;
		}

		static void WriteDataCallback( IntPtr dataPtr, int size )
		{
			// The list hands back a struct copy, but its Blocks array is shared, so the copy
			// writes into the stored surface. Data may arrive in several chunks, and the offset
			// advances past each one.
			var surface = createdSurfaces[ createdSurfaces.Count - 1 ];

			Marshal.Copy( dataPtr, surface.Blocks, currentOffset, size );
			currentOffset += size;
		}

		unsafe public DDSImage Generate( byte[] rgba, Vec2I size, DDSImage.FormatTypes format, bool generateMipmaps )
		{
			inputOptions.SetTextureLayout( TextureType.Texture2D, size.X, size.Y, 1 );

			//check is alpha channel need
			bool alphaNeed = false;
			byte[] rgba2 = new byte[ rgba.Length ];

			for( int y = 0; y < size.Y; y++ )
			{
				for( int x = 0; x < size.X; x++ )
				{
					// Four bytes per pixel in row order. On a 4-pixel-wide image, pixel x=1, y=2
					// starts at (2*4+1)*4 = 36.
					int index = y * size.X + x;
					index *= 4;

					//must be BGR order?
					rgba2[ index + 0 ] = rgba[ index + 2 ];
					rgba2[ index + 1 ] = rgba[ index + 1 ];
					rgba2[ index + 2 ] = rgba[ index + 0 ];
					rgba2[ index + 3 ] = rgba[ index + 3 ];

					// After the R/B swap the bytes read B,G,R,A; swapping offsets 1 and 2 turns
					// them into B,R,G,A.
					if( format == DDSImage.FormatTypes._3DC )
					{
						//OpenGL ATI2 normal map need GR order
						byte v = rgba2[ index + 1 ];
						rgba2[ index + 1 ] = rgba2[ index + 2 ];
						rgba2[ index + 2 ] = v;
					}

					// Any pixel whose alpha is not 255 marks the image as needing alpha. Only the
					// DXT1 case reads this, choosing DXT1a.
					byte alpha = rgba2[ index + 3 ];
					if( alpha != 255 )
						alphaNeed = true;
				}
			}

			// rgba2 is pinned only for the duration of the SetMipmapData call.
			fixed ( byte* data2 = rgba2 )
			{
				inputOptions.SetMipmapData( new IntPtr( data2 ), size.X, size.Y, 1, 0, 0 );
			}

			inputOptions.SetWrapMode( WrapMode.Repeat );
			inputOptions.SetFormat( InputFormat.BGRA_8UB );
			inputOptions.SetMipmapGeneration( generateMipmaps );

			switch( format )
			{
			case DDSImage.FormatTypes.DXT1:
				compressionOptions.SetFormat( alphaNeed ? Format.DXT1a : Format.DXT1 );
				break;

			case DDSImage.FormatTypes.DXT3:
				compressionOptions.SetFormat( Format.DXT3 );
				break;

			case DDSImage.FormatTypes.DXT5:
				compressionOptions.SetFormat( Format.DXT5 );
				break;

			case DDSImage.FormatTypes._3DC:
				compressionOptions.SetFormat( Format.BC5 );
				break;

			case DDSImage.FormatTypes.R8G8B8:
				compressionOptions.SetFormat( Format.RGB );
				break;

			case DDSImage.FormatTypes.A8R8G8B8:
				compressionOptions.SetFormat( Format.RGB );
				break;

			default:
				Log.Fatal( "DDSImageManager: Generate: Format \"{0}\" are not supported.", format );
				break;
			}

			compressionOptions.SetQuality( Quality.Production );

			// Header output is off, so the callbacks receive only surface data and the surfaces
			// hold raw blocks.
			outputOptions.SetOutputHeader( false );
			outputOptions.SetOutputHandler(
				new OutputOptions.BeginImageDelegate( BeginImageCallback ),
				new OutputOptions.WriteDataDelegate( WriteDataCallback ) );

			createdSurfaces = new List<DDSImage.Surface>();
			if( !compressor.Compress( inputOptions, compressionOptions, outputOptions ) )
			{
				Log.Fatal( "DDSImagaManage: Generate: Compression failed." );
				return null;
			}

			// A request for R8G8B8 is recorded in the returned image as A8R8G8B8.
			var format2 = format;
			if( format2 == DDSImage.FormatTypes.R8G8B8 )
				format2 = DDSImage.FormatTypes.A8R8G8B8;

			var image = new DDSImage( format2, createdSurfaces.ToArray() );
			// Clearing the shared fields leaves the next Generate call to start from a fresh list
			// and offset zero.
			createdSurfaces = null;
			currentOffset = 0;

			return image;
		}

		static public void WriteFile( Stream output, DDSImage image )
		{
			NativeDDSWriter.WriteDDS( output, image );
		}
	}
}
