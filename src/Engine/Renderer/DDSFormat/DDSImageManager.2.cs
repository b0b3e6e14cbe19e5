/*
 * Converts an RGBA pixel array into a DDSImage through a native compressor owned by a single
 * shared instance, and saves images with DdsWriter. Init creates that instance and its four native
 * objects, and Shutdown disposes them, so Generate works only between the two calls. Generate
 * swaps the pixels to BGRA, sets the input, compression and output options, and runs Compress. The
 * compressor's output callbacks fill a static surface list, which then becomes the returned image.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.IO;
using Engine.MathEx;
using Quality = OgreInterop.DO.Quality;
using Format = OgreInterop.DO.Format;
using InputFormat = OgreInterop.DO.InputFormat;
using TextureType = OgreInterop.DO.TextureType;
using WrapMode = OgreInterop.DO.WrapMode;

namespace Engine.Renderer.DDSFormat
{
	public class DDSImageManager
	{
		/// <summary>
		/// Singleton set by Init and cleared by Shutdown; Instance returns null outside that
		/// window.
		/// </summary>
		static DDSImageManager instance;

		OgreInterop.DO.InputOptions inputOptions;
		OgreInterop.DO.CompressionOptions compressionOptions;
		OgreInterop.DO.OutputOptions outputOptions;
		OgreInterop.DO.Compressor compressor;

		/////////////////////////////////////////

		public DDSImageManager()
		{
		}

		public static void Init()
		{
			// Calling Init a second time without Shutdown is logged as fatal.
			if( instance != null )
				Log.Fatal( "DDSImageManager: Init: Instance are already created." );

			instance = new DDSImageManager();

			instance.Construct();
		}

		public static void Shutdown()
		{
			if( instance != null )
			{
				instance.Destruct();
				instance = null;
			}
		}

		public static DDSImageManager Instance
		{
			get { return instance; }
		}

		void Construct()
		{
			compressor = new OgreInterop.DO.Compressor();
			inputOptions = new OgreInterop.DO.InputOptions();
			compressionOptions = new OgreInterop.DO.CompressionOptions();
			outputOptions = new OgreInterop.DO.OutputOptions();
		}

		void Destruct()
		{
			inputOptions.Dispose();
			compressionOptions.Dispose();
			outputOptions.Dispose();
			compressor.Dispose();
		}

		/////////////////////////////////////////

		static List<DDSImage.Surface> compressedSurfaces;
		static int compressedSurfaceIndex;

		/// <summary>
		/// Compressor callback for each new image: it appends a surface of size bytes and resets
		/// the write offset. depth, face and miplevel are not stored, so surfaces stay in the order
		/// the compressor emits them.
		/// </summary>
		static void _OutputBeginImage( int size, int width, int height, int depth, int face, int miplevel )
		{
			var s = new DDSImage.Surface();
			s.Size = new Vec2i( width, height );
			s.Blocks = new byte[ size ];
			compressedSurfaces.Add( s );
			compressedSurfaceIndex = 0;
		}
		static void _OutputWriteData( IntPtr buffer, int size )
		{
			// Data always goes into the most recently begun surface at the running offset.
			// Marshal.Copy throws if the chunks exceed the size given at begin.
			DDSImage.Surface currentSurface = compressedSurfaces[ compressedSurfaces.Count - 1 ];

			Marshal.Copy( buffer, currentSurface.Blocks, compressedSurfaceIndex, size );
			compressedSurfaceIndex += size;
		}

		public unsafe DDSImage Generate( byte[] rgba, Vec2i size,
			DDSImage.FormatTypes format, bool generateMipmaps )
		{
			inputOptions.SetTextureLayout( TextureType.Texture2D,
				size.X, size.Y, 1 );

			//Flip RGBA -> BGRA
			bool anyAlpha = false;
			byte[] bgra = new byte[ rgba.Length ];
			for( int y = 0; y < size.Y; y++ )
			{
				for( int x = 0; x < size.X; x++ )
				{
					// Each pixel takes four bytes in row-major order, so x=2, y=1 in a width-4
					// image gives (1*4+2)*4 = 24.
					int index = ( y * size.X + x ) * 4;

					bgra[ index + 0 ] = rgba[ index + 2 ];
					bgra[ index + 1 ] = rgba[ index + 1 ];
					bgra[ index + 2 ] = rgba[ index + 0 ];
					bgra[ index + 3 ] = rgba[ index + 3 ];

					// For ThreeDC the two middle bytes are swapped after the flip, so RGBA
					// (10,20,30,40) ends up as (30,10,20,40).
					if( format == DDSImage.FormatTypes.ThreeDC )
					{
						byte temp = bgra[ index + 1 ];
						bgra[ index + 1 ] = bgra[ index + 2 ];
						bgra[ index + 2 ] = temp;
					}

					byte a = bgra[ index + 3 ];
					// Any pixel with alpha below 255 sets this flag. It matters only for DXT1,
					// which then becomes DXT1a.
					if( a != 255 )
						anyAlpha = true;
				}
			}

			// The array is pinned only while SetMipmapData runs.
			fixed( byte* p = bgra )
			{
				inputOptions.SetMipmapData( (IntPtr)p, size.X, size.Y, 1, 0, 0 );
			}
			inputOptions.SetWrapMode( WrapMode.Repeat );
			inputOptions.SetFormat( InputFormat.BGRA_8UB );
			inputOptions.SetMipmapGeneration( generateMipmaps );

			//Compression options
			switch( format )
			{
			case DDSImage.FormatTypes.DXT1:
				compressionOptions.SetFormat( anyAlpha ? Format.DXT1a : Format.DXT1 );
				break;
			case DDSImage.FormatTypes.DXT3:
				compressionOptions.SetFormat( Format.DXT3 );
				break;
			case DDSImage.FormatTypes.DXT5:
				compressionOptions.SetFormat( Format.DXT5 );
				break;
			case DDSImage.FormatTypes.ThreeDC:
				compressionOptions.SetFormat( Format.BC5 );
				break;
			// Both uncompressed formats use RGB output, and the result is labelled A8R8G8B8
			// further down.
			case DDSImage.FormatTypes.R8G8B8:
			case DDSImage.FormatTypes.A8R8G8B8:
				compressionOptions.SetFormat( Format.RGB );
				break;
			default:
				Log.Fatal( "DDSImageManager: Generate: Format \"{0}\" are not supported.", format );
				break;
			}

			compressionOptions.SetQuality( Quality.Production );

			//Output options
			outputOptions.SetOutputHeader( false );
			// The handlers are static and write to static fields, so Generate calls must not
			// overlap.
			outputOptions.SetOutputHandler(
				new OgreInterop.DO.OutputOptions.BeginImageDelegate( _OutputBeginImage ),
				new OgreInterop.DO.OutputOptions.WriteDataDelegate( _OutputWriteData ) );

			compressedSurfaces = new List<DDSImage.Surface>();
			if( !compressor.Compress( inputOptions, compressionOptions, outputOptions ) )
			{
				Log.Fatal( "DDSImagaManage: Generate: Compression failed." );
				return null;
			}

			DDSImage.FormatTypes f = format;
			// An R8G8B8 request is reported as A8R8G8B8 in the returned image.
			if( f == DDSImage.FormatTypes.R8G8B8 )
				f = DDSImage.FormatTypes.A8R8G8B8;

			DDSImage image = new DDSImage( f, compressedSurfaces.ToArray() );
			compressedSurfaces = null;
			compressedSurfaceIndex = 0;

			return image;
		}

		public static void WriteFile( Stream output, DDSImage image )
		{
			OgreInterop.DdsWriter.Save( output, image );
		}
	}
}
