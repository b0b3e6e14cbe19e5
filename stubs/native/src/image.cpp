// Stand-in for the native renderer: the image manager (load from a file or a buffer, save, scale)
// and the image codecs behind it. PNG, JPEG, TGA, BMP and the other common formats are decoded and
// encoded with Debian's stb headers (libstb-dev); DDS files (DXT1/3/5 and uncompressed) are read
// here.
#include "common.h"
#include "image.h"

#include <algorithm>
#include <cctype>
#include <fstream>
#include <iterator>

#define STB_IMAGE_STATIC
#define STB_IMAGE_IMPLEMENTATION
#include <stb/stb_image.h>
#define STB_IMAGE_WRITE_STATIC
#define STB_IMAGE_WRITE_IMPLEMENTATION
#include <stb/stb_image_write.h>
#define STB_IMAGE_RESIZE_STATIC
#define STB_IMAGE_RESIZE_IMPLEMENTATION
#include <stb/stb_image_resize.h>

namespace image
{
	bool GetLayout( int format, Layout& layout )
	{
		switch( format )
		{
		case PF_L8: layout = { 1, 0, 0, 0, -1 }; return true;
		case PF_A8: layout = { 1, -1, -1, -1, 0 }; return true;
		case PF_BYTE_LA: layout = { 2, 0, 0, 0, 1 }; return true;
		//packed formats name the components from the high bits down; bytes are little-endian
		case PF_R8G8B8: layout = { 3, 2, 1, 0, -1 }; return true;
		case PF_B8G8R8: layout = { 3, 0, 1, 2, -1 }; return true;
		case PF_A8R8G8B8: layout = { 4, 2, 1, 0, 3 }; return true;
		case PF_A8B8G8R8: layout = { 4, 0, 1, 2, 3 }; return true;
		case PF_B8G8R8A8: layout = { 4, 1, 2, 3, 0 }; return true;
		case PF_X8R8G8B8: layout = { 4, 2, 1, 0, -1 }; return true;
		case PF_X8B8G8R8: layout = { 4, 0, 1, 2, -1 }; return true;
		case PF_R8G8B8A8: layout = { 4, 3, 2, 1, 0 }; return true;
		}
		return false;
	}

	static std::string Lower( std::string s )
	{
		for( char& c : s )
			c = (char)std::tolower( (unsigned char)c );
		return s;
	}

	static std::string Extension( const std::string& name )
	{
		size_t dot = name.find_last_of( '.' );
		return Lower( dot == std::string::npos ? name : name.substr( dot + 1 ) );
	}

	/////////////////////////////////////////////////////////////////////////////////////////////
	// DDS

	static uint32_t Read32( const uint8_t* p )
	{
		return (uint32_t)p[ 0 ] | ( (uint32_t)p[ 1 ] << 8 ) | ( (uint32_t)p[ 2 ] << 16 ) | ( (uint32_t)p[ 3 ] << 24 );
	}

	static void Decode565( uint16_t c, int& r, int& g, int& b )
	{
		int r5 = ( c >> 11 ) & 31, g6 = ( c >> 5 ) & 63, b5 = c & 31;
		r = ( r5 << 3 ) | ( r5 >> 2 );
		g = ( g6 << 2 ) | ( g6 >> 4 );
		b = ( b5 << 3 ) | ( b5 >> 2 );
	}

	// Writes the 16 pixels of a colour block as BGRA into block (4x4, 4 bytes each).
	static void DecodeColorBlock( const uint8_t* p, bool alwaysFourColors, uint8_t* block )
	{
		uint16_t c0 = (uint16_t)( p[ 0 ] | ( p[ 1 ] << 8 ) );
		uint16_t c1 = (uint16_t)( p[ 2 ] | ( p[ 3 ] << 8 ) );
		int palette[ 4 ][ 4 ];
		Decode565( c0, palette[ 0 ][ 0 ], palette[ 0 ][ 1 ], palette[ 0 ][ 2 ] );
		Decode565( c1, palette[ 1 ][ 0 ], palette[ 1 ][ 1 ], palette[ 1 ][ 2 ] );
		palette[ 0 ][ 3 ] = palette[ 1 ][ 3 ] = 255;
		for( int c = 0; c < 3; c++ )
		{
			if( c0 > c1 || alwaysFourColors )
			{
				palette[ 2 ][ c ] = ( 2 * palette[ 0 ][ c ] + palette[ 1 ][ c ] ) / 3;
				palette[ 3 ][ c ] = ( palette[ 0 ][ c ] + 2 * palette[ 1 ][ c ] ) / 3;
			}
			else
			{
				palette[ 2 ][ c ] = ( palette[ 0 ][ c ] + palette[ 1 ][ c ] ) / 2;
				palette[ 3 ][ c ] = 0;
			}
		}
		palette[ 2 ][ 3 ] = 255;
		palette[ 3 ][ 3 ] = ( c0 > c1 || alwaysFourColors ) ? 255 : 0;

		uint32_t bits = Read32( p + 4 );
		for( int i = 0; i < 16; i++ )
		{
			int* color = palette[ ( bits >> ( i * 2 ) ) & 3 ];
			block[ i * 4 + 0 ] = (uint8_t)color[ 2 ];
			block[ i * 4 + 1 ] = (uint8_t)color[ 1 ];
			block[ i * 4 + 2 ] = (uint8_t)color[ 0 ];
			block[ i * 4 + 3 ] = (uint8_t)color[ 3 ];
		}
	}

	static void DecodeInterpolatedAlpha( const uint8_t* p, uint8_t* block )
	{
		int values[ 8 ];
		values[ 0 ] = p[ 0 ];
		values[ 1 ] = p[ 1 ];
		if( values[ 0 ] > values[ 1 ] )
		{
			for( int i = 1; i < 7; i++ )
				values[ i + 1 ] = ( ( 7 - i ) * values[ 0 ] + i * values[ 1 ] ) / 7;
		}
		else
		{
			for( int i = 1; i < 5; i++ )
				values[ i + 1 ] = ( ( 5 - i ) * values[ 0 ] + i * values[ 1 ] ) / 5;
			values[ 6 ] = 0;
			values[ 7 ] = 255;
		}
		uint64_t bits = 0;
		for( int i = 0; i < 6; i++ )
			bits |= (uint64_t)p[ 2 + i ] << ( i * 8 );
		for( int i = 0; i < 16; i++ )
			block[ i * 4 + 3 ] = (uint8_t)values[ ( bits >> ( i * 3 ) ) & 7 ];
	}

	static int MaskShift( uint32_t mask )
	{
		int shift = 0;
		while( mask && !( mask & 1 ) )
		{
			mask >>= 1;
			shift++;
		}
		return shift;
	}

	static int MaskChannel( uint32_t value, uint32_t mask )
	{
		if( !mask )
			return -1;
		uint32_t max = mask >> MaskShift( mask );
		return (int)( ( ( value & mask ) >> MaskShift( mask ) ) * 255 / max );
	}

	static bool DecodeDDS( const uint8_t* data, size_t size, Image& image, std::string& error )
	{
		if( size < 128 || Read32( data ) != 0x20534444 || Read32( data + 4 ) != 124 )
		{
			error = "Not a DDS file.";
			return false;
		}
		uint32_t height = Read32( data + 12 );
		uint32_t width = Read32( data + 16 );
		const uint8_t* pf = data + 76;
		uint32_t pfFlags = Read32( pf + 4 );
		uint32_t fourCC = Read32( pf + 8 );
		uint32_t bitCount = Read32( pf + 12 );
		uint32_t masks[ 4 ] = { Read32( pf + 16 ), Read32( pf + 20 ), Read32( pf + 24 ), Read32( pf + 28 ) };
		uint32_t caps2 = Read32( data + 112 );
		if( caps2 & ( 0x200 | 0x200000 ) )
		{
			error = "DDS cube maps and volume textures are not supported.";
			return false;
		}
		if( width == 0 || height == 0 )
		{
			error = "Invalid DDS image size.";
			return false;
		}

		const uint8_t* pixels = data + 128;
		size_t available = size - 128;
		image.width = (int)width;
		image.height = (int)height;

		if( pfFlags & 0x4 )
		{
			int kind;
			if( fourCC == 0x31545844 )//DXT1
				kind = 1;
			else if( fourCC == 0x33545844 )//DXT3
				kind = 3;
			else if( fourCC == 0x35545844 )//DXT5
				kind = 5;
			else
			{
				error = "Unsupported DDS compression format.";
				return false;
			}
			int blockSize = kind == 1 ? 8 : 16;
			uint32_t blocksX = ( width + 3 ) / 4, blocksY = ( height + 3 ) / 4;
			if( available < (size_t)blocksX * blocksY * blockSize )
			{
				error = "DDS file is truncated.";
				return false;
			}
			image.format = PF_A8R8G8B8;
			image.pixels.assign( (size_t)width * height * 4, 0 );
			uint8_t block[ 64 ];
			for( uint32_t by = 0; by < blocksY; by++ )
			{
				for( uint32_t bx = 0; bx < blocksX; bx++ )
				{
					const uint8_t* p = pixels + ( (size_t)by * blocksX + bx ) * blockSize;
					if( kind == 1 )
						DecodeColorBlock( p, false, block );
					else
					{
						DecodeColorBlock( p + 8, true, block );
						if( kind == 3 )
						{
							for( int i = 0; i < 16; i++ )
							{
								int v = ( p[ i / 2 ] >> ( ( i & 1 ) * 4 ) ) & 15;
								block[ i * 4 + 3 ] = (uint8_t)( v * 17 );
							}
						}
						else
							DecodeInterpolatedAlpha( p, block );
					}
					for( int y = 0; y < 4; y++ )
					{
						for( int x = 0; x < 4; x++ )
						{
							uint32_t px = bx * 4 + x, py = by * 4 + y;
							if( px < width && py < height )
								memcpy( &image.pixels[ ( (size_t)py * width + px ) * 4 ], &block[ ( y * 4 + x ) * 4 ], 4 );
						}
					}
				}
			}
			return true;
		}

		bool luminance = ( pfFlags & 0x20000 ) != 0;
		if( !( pfFlags & 0x40 ) && !luminance )
		{
			error = "Unsupported DDS pixel format.";
			return false;
		}
		if( bitCount != 8 && bitCount != 16 && bitCount != 24 && bitCount != 32 )
		{
			error = "Unsupported DDS bit count.";
			return false;
		}
		int pixelBytes = bitCount / 8;
		if( available < (size_t)width * height * pixelBytes )
		{
			error = "DDS file is truncated.";
			return false;
		}
		bool alpha = ( pfFlags & 0x1 ) && masks[ 3 ];
		image.format = alpha ? PF_A8R8G8B8 : PF_R8G8B8;
		int outBytes = alpha ? 4 : 3;
		image.pixels.resize( (size_t)width * height * outBytes );
		for( size_t i = 0; i < (size_t)width * height; i++ )
		{
			uint32_t v = 0;
			for( int b = 0; b < pixelBytes; b++ )
				v |= (uint32_t)pixels[ i * pixelBytes + b ] << ( b * 8 );
			int r = MaskChannel( v, masks[ 0 ] );
			int g = luminance ? r : MaskChannel( v, masks[ 1 ] );
			int bl = luminance ? r : MaskChannel( v, masks[ 2 ] );
			uint8_t* out = &image.pixels[ i * outBytes ];
			out[ 0 ] = (uint8_t)std::max( bl, 0 );
			out[ 1 ] = (uint8_t)std::max( g, 0 );
			out[ 2 ] = (uint8_t)std::max( r, 0 );
			if( alpha )
				out[ 3 ] = (uint8_t)MaskChannel( v, masks[ 3 ] );
		}
		return true;
	}

	/////////////////////////////////////////////////////////////////////////////////////////////

	bool Decode( const uint8_t* data, size_t size, const std::string& type, Image& image, std::string& error )
	{
		if( Extension( type ) == "dds" || ( size >= 4 && Read32( data ) == 0x20534444 ) )
			return DecodeDDS( data, size, image, error );

		int width, height, channels;
		stbi_uc* decoded = stbi_load_from_memory( data, (int)size, &width, &height, &channels, 0 );
		if( !decoded )
		{
			const char* reason = stbi_failure_reason();
			error = std::string( "Unable to decode image (" ) + ( reason ? reason : "unknown" ) + ").";
			return false;
		}

		//grey or RGB give R8G8B8, with alpha A8R8G8B8: blue, green, red (, alpha) in memory
		bool alpha = channels == 2 || channels == 4;
		int outBytes = alpha ? 4 : 3;
		image.width = width;
		image.height = height;
		image.format = alpha ? PF_A8R8G8B8 : PF_R8G8B8;
		image.pixels.resize( (size_t)width * height * outBytes );
		for( size_t i = 0; i < (size_t)width * height; i++ )
		{
			const stbi_uc* in = decoded + i * channels;
			uint8_t* out = &image.pixels[ i * outBytes ];
			if( channels <= 2 )
			{
				out[ 0 ] = out[ 1 ] = out[ 2 ] = in[ 0 ];
				if( alpha )
					out[ 3 ] = in[ 1 ];
			}
			else
			{
				out[ 0 ] = in[ 2 ];
				out[ 1 ] = in[ 1 ];
				out[ 2 ] = in[ 0 ];
				if( alpha )
					out[ 3 ] = in[ 3 ];
			}
		}
		stbi_image_free( decoded );
		return true;
	}

	bool Save( const std::string& fileName, const Image& image, std::string& error )
	{
		Layout layout;
		if( !GetLayout( image.format, layout ) )
		{
			error = "Unsupported pixel format.";
			return false;
		}
		if( image.width <= 0 || image.height <= 0 || image.pixels.size() < (size_t)image.width * image.height * layout.bytes )
		{
			error = "Invalid image data.";
			return false;
		}

		//to red, green, blue (, alpha) bytes
		int channels = layout.a >= 0 ? 4 : 3;
		std::vector<uint8_t> rgba( (size_t)image.width * image.height * channels );
		for( size_t i = 0; i < (size_t)image.width * image.height; i++ )
		{
			const uint8_t* in = &image.pixels[ i * layout.bytes ];
			uint8_t* out = &rgba[ i * channels ];
			out[ 0 ] = layout.r >= 0 ? in[ layout.r ] : 0;
			out[ 1 ] = layout.g >= 0 ? in[ layout.g ] : 0;
			out[ 2 ] = layout.b >= 0 ? in[ layout.b ] : 0;
			if( channels == 4 )
				out[ 3 ] = in[ layout.a ];
		}

		std::string extension = Extension( fileName );
		int result;
		if( extension == "png" )
			result = stbi_write_png( fileName.c_str(), image.width, image.height, channels, rgba.data(), image.width * channels );
		else if( extension == "tga" )
			result = stbi_write_tga( fileName.c_str(), image.width, image.height, channels, rgba.data() );
		else if( extension == "jpg" || extension == "jpeg" )
			result = stbi_write_jpg( fileName.c_str(), image.width, image.height, channels, rgba.data(), 90 );
		else if( extension == "bmp" )
			result = stbi_write_bmp( fileName.c_str(), image.width, image.height, channels, rgba.data() );
		else
		{
			error = "Unsupported image file type \"" + extension + "\".";
			return false;
		}
		if( !result )
		{
			error = "Unable to write file \"" + fileName + "\".";
			return false;
		}
		return true;
	}

	bool Scale( const uint8_t* source, int width, int height, int format, uint8_t* dest, int newWidth, int newHeight, int filter )
	{
		Layout layout;
		if( !GetLayout( format, layout ) || width <= 0 || height <= 0 || newWidth <= 0 || newHeight <= 0 )
			return false;

		//Filters: Nearest, Linear, Bilinear, Box, Triangle, Bicubic
		if( filter == 0 )
		{
			for( int y = 0; y < newHeight; y++ )
			{
				int sy = (int)( ( (int64_t)y * height ) / newHeight );
				for( int x = 0; x < newWidth; x++ )
				{
					int sx = (int)( ( (int64_t)x * width ) / newWidth );
					memcpy( dest + ( (size_t)y * newWidth + x ) * layout.bytes, source + ( (size_t)sy * width + sx ) * layout.bytes, layout.bytes );
				}
			}
			return true;
		}

		stbir_filter stbFilter = STBIR_FILTER_TRIANGLE;
		if( filter == 3 )
			stbFilter = STBIR_FILTER_BOX;
		else if( filter == 5 )
			stbFilter = STBIR_FILTER_CATMULLROM;
		int alphaChannel = layout.a >= 0 ? layout.a : STBIR_ALPHA_CHANNEL_NONE;
		return stbir_resize_uint8_generic( source, width, height, 0, dest, newWidth, newHeight, 0, layout.bytes, alphaChannel, 0,
			STBIR_EDGE_CLAMP, stbFilter, STBIR_COLORSPACE_LINEAR, nullptr ) != 0;
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// entry points

namespace
{
	// The error text of the last failed call: a static string, not to be freed by the caller.
	thread_local String16 lastError;

	const char16_t* StaticError( const std::string& text )
	{
		lastError.assign( text.begin(), text.end() );
		return lastError.c_str();
	}

	// Hands a decoded image out: a malloc'ed copy of the pixels, returned through freeData.
	int32_t GiveImage( const image::Image& image, void** outData, int* outWidth, int* outHeight, int* outNumMipmaps,
		int* outFSAA, int* outFormat, int* outFaceCount, int* outBpp, const char16_t** outStaticString )
	{
		void* data = malloc( image.pixels.size() );
		memcpy( data, image.pixels.data(), image.pixels.size() );
		image::Layout layout;
		image::GetLayout( image.format, layout );
		*outData = data;
		*outWidth = image.width;
		*outHeight = image.height;
		*outNumMipmaps = 0;
		*outFSAA = 0;
		*outFormat = image.format;
		*outFaceCount = 1;
		//bits per pixel
		*outBpp = layout.bytes * 8;
		*outStaticString = nullptr;
		return 1;
	}

	int32_t Fail( const std::string& error, void** outData, int* outWidth, int* outHeight, int* outNumMipmaps,
		int* outFSAA, int* outFormat, int* outFaceCount, int* outBpp, const char16_t** outStaticString )
	{
		*outData = nullptr;
		*outWidth = *outHeight = *outNumMipmaps = *outFSAA = *outFaceCount = *outBpp = 0;
		*outFormat = image::PF_UNKNOWN;
		*outStaticString = StaticError( error );
		return 0;
	}
}

// Returns bools as 0 or 1 in the whole register.
EXPORT int32_t OgreImageManager_loadFromFile( void* /*root*/, const char16_t* filePath, void** outData, int* outWidth,
	int* outHeight, int* outNumMipmaps, int* outFSAA, int* outFormat, int* outFaceCount, int* outBpp,
	const char16_t** outStaticString )
{
	std::string path = Utf16To8( ToString16( filePath ) );
	std::ifstream file( path, std::ios::binary );
	if( !file )
		return Fail( "Unable to open file \"" + path + "\".", outData, outWidth, outHeight, outNumMipmaps, outFSAA, outFormat,
			outFaceCount, outBpp, outStaticString );
	std::vector<uint8_t> bytes( ( std::istreambuf_iterator<char>( file ) ), std::istreambuf_iterator<char>() );

	image::Image image;
	std::string error;
	if( !image::Decode( bytes.data(), bytes.size(), path, image, error ) )
		return Fail( error, outData, outWidth, outHeight, outNumMipmaps, outFSAA, outFormat, outFaceCount, outBpp, outStaticString );
	return GiveImage( image, outData, outWidth, outHeight, outNumMipmaps, outFSAA, outFormat, outFaceCount, outBpp, outStaticString );
}

// fileName (a file name or just its extension) comes as an 8-bit string.
EXPORT int32_t OgreImageManager_loadFromBuffer( void* /*root*/, const uint8_t* fileBuffer, int fileBufferSize, const char* fileName,
	void** outData, int* outWidth, int* outHeight, int* outNumMipmaps, int* outFSAA, int* outFormat, int* outFaceCount,
	int* outBpp, const char16_t** outStaticString )
{
	image::Image image;
	std::string error;
	if( !fileBuffer || fileBufferSize <= 0 )
		error = "Empty image data.";
	else if( image::Decode( fileBuffer, (size_t)fileBufferSize, fileName ? fileName : "", image, error ) )
		return GiveImage( image, outData, outWidth, outHeight, outNumMipmaps, outFSAA, outFormat, outFaceCount, outBpp, outStaticString );
	return Fail( error, outData, outWidth, outHeight, outNumMipmaps, outFSAA, outFormat, outFaceCount, outBpp, outStaticString );
}

EXPORT void OgreImageManager_freeData( void* /*root*/, void* buffer )
{
	free( buffer );
}

// The sixth argument is the image's depth (1 for a 2D image).
EXPORT int32_t OgreImageManager_save( void* /*root*/, const char16_t* fileName, const uint8_t* data, int width, int height,
	int depth, int format, int faceCount, int numMipmaps, const char16_t** outStaticString )
{
	*outStaticString = nullptr;
	image::Layout layout;
	if( !image::GetLayout( format, layout ) )
	{
		*outStaticString = StaticError( "Unsupported pixel format." );
		return 0;
	}
	if( depth != 1 || faceCount != 1 )
	{
		*outStaticString = StaticError( "Only 2D images can be saved." );
		return 0;
	}

	//the first level; mipmaps follow it in the data
	image::Image image;
	image.width = width;
	image.height = height;
	image.format = format;
	if( data && width > 0 && height > 0 )
		image.pixels.assign( data, data + (size_t)width * height * layout.bytes );

	std::string error;
	if( !image::Save( Utf16To8( ToString16( fileName ) ), image, error ) )
	{
		*outStaticString = StaticError( error );
		return 0;
	}
	return 1;
}

// The source is width by height pixels; outPtr takes newWidth by newHeight pixels of the same
// format.
EXPORT void OgreImageManager_scale( void* /*root*/, const uint8_t* data, int width, int height, int format, int newWidth,
	int newHeight, int filter, uint8_t* outPtr )
{
	image::Scale( data, width, height, format, outPtr, newWidth, newHeight, filter );
}
