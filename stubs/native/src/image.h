// Stand-in for the native renderer: decoding, encoding and scaling of images, with pixels in the
// renderer's pixel formats (PixelFormat numbering of the managed side).
#pragma once
#include <cstddef>
#include <cstdint>
#include <string>
#include <vector>

namespace image
{
	// Pixel format numbers that cross from and to managed code.
	enum PixelFormatId
	{
		PF_UNKNOWN = 0,
		PF_L8 = 1,
		PF_A8 = 3,
		PF_BYTE_LA = 5,
		PF_R8G8B8 = 10,
		PF_B8G8R8 = 11,
		PF_A8R8G8B8 = 12,
		PF_A8B8G8R8 = 13,
		PF_B8G8R8A8 = 14,
		PF_X8R8G8B8 = 26,
		PF_X8B8G8R8 = 27,
		PF_R8G8B8A8 = 28,
	};

	// Byte layout of a format of 8-bit channels: size of a pixel and the byte of each channel
	// (-1 where the format lacks it; luminance formats give red, green and blue the same byte).
	struct Layout
	{
		int bytes;
		int r, g, b, a;
	};

	// False for formats that are not made of 8-bit channels.
	bool GetLayout( int format, Layout& layout );

	struct Image
	{
		int width = 0;
		int height = 0;
		int format = PF_UNKNOWN;
		std::vector<uint8_t> pixels;
	};

	// Decodes an image file held in memory. type is the file's extension (or name) and picks the
	// DDS reader; other files are recognised by their contents (PNG, JPEG, TGA, BMP, PSD, GIF, HDR,
	// PNM). Pixels come as R8G8B8 or, with alpha, A8R8G8B8.
	bool Decode( const uint8_t* data, size_t size, const std::string& type, Image& image, std::string& error );

	// Writes a 2D image to a file whose extension picks the encoder (png, tga, jpg, bmp).
	bool Save( const std::string& fileName, const Image& image, std::string& error );

	// Scales an image of 8-bit channels; filter uses the managed ImageManager.Filters numbering.
	bool Scale( const uint8_t* source, int width, int height, int format, uint8_t* dest, int newWidth, int newHeight, int filter );
}
