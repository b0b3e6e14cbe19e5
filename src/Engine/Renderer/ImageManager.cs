/*
 * Loads, saves and scales images through the native image manager. A load hands back the pixels
 * as a managed copy (the native buffer goes back through freeData) with the size, mipmap count,
 * pixel format, bytes per pixel and face count; a failed load or save gives the native error text.
 */
using System;
using System.Runtime.InteropServices;
using Engine.MathEx;
using OgreInterop2;

namespace Engine.Renderer
{
	public static class ImageManager
	{
		/// <summary>
		/// The filter used to scale an image.
		/// </summary>
		public enum Filters
		{
			Nearest,
			Linear,
			Bilinear,
			Box,
			Triangle,
			Bicubic,
		}

		/////////////////////////////////////////

		static int GetDataSize( int width, int height, int numMipmaps, int bytesPerPixel, int numFaces )
		{
			int size = 0;
			for( int mipmap = 0; mipmap <= numMipmaps; mipmap++ )
				size += Math.Max( 1, width >> mipmap ) * Math.Max( 1, height >> mipmap ) * bytesPerPixel;
			return size * numFaces;
		}

		static unsafe bool ReadResult( bool result, IntPtr dataPointer, int width, int height, int nativeNumMipmaps,
			PixelFormat nativeFormat, int faceCount, int bitsPerPixel, IntPtr errorPointer, out byte[] data, out Vec2i size,
			out int numMipmaps, out PixelFormat format, out int bytesPerPixel, out int numFaces, out string error )
		{
			if( !result )
			{
				data = null;
				size = Vec2i.Zero;
				numMipmaps = 0;
				format = nativeFormat;
				bytesPerPixel = 0;
				numFaces = 0;
				//a static string of the native side: read, not freed
				error = errorPointer != IntPtr.Zero ? Marshal.PtrToStringUni( errorPointer ) : "Unknown error";
				return false;
			}

			size = new Vec2i( width, height );
			numMipmaps = nativeNumMipmaps;
			format = nativeFormat;
			bytesPerPixel = bitsPerPixel / 8;
			numFaces = faceCount;
			error = null;

			data = new byte[ GetDataSize( width, height, numMipmaps, bytesPerPixel, numFaces ) ];
			Marshal.Copy( dataPointer, data, 0, data.Length );
			ImageManagerNative.freeData( (void*)RendererWorld.NativeRoot, dataPointer );
			return true;
		}

		/// <summary>
		/// Loads an image file.
		/// </summary>
		public static unsafe bool LoadFromFile( string fileName, out byte[] data, out Vec2i size, out int numMipmaps,
			out PixelFormat format, out int bytesPerPixel, out int numFaces, out string error )
		{
			IntPtr dataPointer, errorPointer;
			int width, height, nativeNumMipmaps, fsaa, faceCount, bitsPerPixel;
			PixelFormat nativeFormat;
			bool result = ImageManagerNative.loadFromFile( (void*)RendererWorld.NativeRoot, fileName, out dataPointer, out width,
				out height, out nativeNumMipmaps, out fsaa, out nativeFormat, out faceCount, out bitsPerPixel, out errorPointer );
			return ReadResult( result, dataPointer, width, height, nativeNumMipmaps, nativeFormat, faceCount, bitsPerPixel,
				errorPointer, out data, out size, out numMipmaps, out format, out bytesPerPixel, out numFaces, out error );
		}

		/// <summary>
		/// Loads an image from the contents of a file.
		/// </summary>
		/// <param name="buffer">The contents of the file.</param>
		/// <param name="fileType">The file type: its extension, as "png".</param>
		public static unsafe bool LoadFromBuffer( byte[] buffer, string fileType, out byte[] data, out Vec2i size,
			out int numMipmaps, out PixelFormat format, out int bytesPerPixel, out int numFaces, out string error )
		{
			IntPtr dataPointer, errorPointer;
			int width, height, nativeNumMipmaps, fsaa, faceCount, bitsPerPixel;
			PixelFormat nativeFormat;
			bool result;
			fixed( byte* pBuffer = buffer )
			{
				result = ImageManagerNative.loadFromBuffer( (void*)RendererWorld.NativeRoot, (IntPtr)pBuffer, buffer.Length,
					fileType, out dataPointer, out width, out height, out nativeNumMipmaps, out fsaa, out nativeFormat,
					out faceCount, out bitsPerPixel, out errorPointer );
			}
			return ReadResult( result, dataPointer, width, height, nativeNumMipmaps, nativeFormat, faceCount, bitsPerPixel,
				errorPointer, out data, out size, out numMipmaps, out format, out bytesPerPixel, out numFaces, out error );
		}

		/// <summary>
		/// Saves an image to a file; the file's extension chooses the file type.
		/// </summary>
		/// <param name="depth">The depth of the image: 1 for a 2D image.</param>
		public static unsafe bool Save( string fileName, byte[] data, Vec2i size, int depth, PixelFormat format,
			int numFaces, int numMipmaps, out string error )
		{
			IntPtr errorPointer;
			bool result;
			fixed( byte* pData = data )
			{
				result = ImageManagerNative.save( (void*)RendererWorld.NativeRoot, fileName, (IntPtr)pData, size.X, size.Y,
					depth, format, numFaces, numMipmaps, out errorPointer );
			}

			if( !result )
			{
				//a static string of the native side: read, not freed
				error = errorPointer != IntPtr.Zero ? Marshal.PtrToStringUni( errorPointer ) : "Unknown error";
				return false;
			}
			error = null;
			return true;
		}

		/// <summary>
		/// Scales an image; returns the pixels of the new size in the same format.
		/// </summary>
		public static unsafe byte[] Scale( byte[] data, Vec2i size, PixelFormat format, Vec2i newSize, Filters filter )
		{
			byte[] result = new byte[ newSize.X * newSize.Y * PixelFormatUtils.GetNumElemBytes( format ) ];
			fixed( byte* pData = data )
			{
				fixed( byte* pResult = result )
				{
					ImageManagerNative.scale( (void*)RendererWorld.NativeRoot, (IntPtr)pData, size.X, size.Y, format,
						newSize.X, newSize.Y, filter, (IntPtr)pResult );
				}
			}
			return result;
		}
	}
}
