// Stand-in for the native renderer: textures, their pixel buffers (one for each face and mipmap,
// kept in system memory), the render textures of render target textures, pixel boxes and the pixel
// format rules (PixelFormat numbering of the native renderer, as the managed side passes it).
#pragma once
#include "world.h"

namespace pixel
{
	enum Format
	{
		PF_UNKNOWN = 0, PF_L8 = 1, PF_L16 = 2, PF_A8 = 3, PF_A4L4 = 4, PF_BYTE_LA = 5, PF_R5G6B5 = 6, PF_B5G6R5 = 7,
		PF_A4R4G4B4 = 8, PF_A1R5G5B5 = 9, PF_R8G8B8 = 10, PF_B8G8R8 = 11, PF_A8R8G8B8 = 12, PF_A8B8G8R8 = 13,
		PF_B8G8R8A8 = 14, PF_A2R10G10B10 = 15, PF_A2B10G10R10 = 16, PF_DXT1 = 17, PF_DXT2 = 18, PF_DXT3 = 19,
		PF_DXT4 = 20, PF_DXT5 = 21, PF_FLOAT16_RGB = 22, PF_FLOAT16_RGBA = 23, PF_FLOAT32_RGB = 24,
		PF_FLOAT32_RGBA = 25, PF_X8R8G8B8 = 26, PF_X8B8G8R8 = 27, PF_R8G8B8A8 = 28, PF_DEPTH = 29,
		PF_SHORT_RGBA = 30, PF_R3G3B2 = 31, PF_FLOAT16_R = 32, PF_FLOAT32_R = 33, PF_SHORT_GR = 34,
		PF_FLOAT16_GR = 35, PF_FLOAT32_GR = 36, PF_SHORT_RGB = 37, PF_PVRTC_RGB2 = 38, PF_PVRTC_RGBA2 = 39,
		PF_PVRTC_RGB4 = 40, PF_PVRTC_RGBA4 = 41, PF_COUNT = 42
	};

	// Bytes of one pixel; 0 for compressed and unknown formats.
	int ElemBytes( int format );
	bool HasAlpha( int format );
	bool IsFloatingPoint( int format );
	bool IsCompressed( int format );
	bool IsDepth( int format );
	// Bytes of width x height x depth pixels (whole blocks for compressed formats).
	size_t MemorySize( int width, int height, int depth, int format );
	// A pixel to and from red, green, blue and alpha in 0..1; false for compressed, depth and
	// unknown formats.
	bool Unpack( int format, const uint8_t* source, float rgba[ 4 ] );
	bool Pack( const float rgba[ 4 ], int format, uint8_t* dest );
}

// A region of pixels in memory; pitches count pixels.
struct PixelBox
{
	void* data = nullptr;
	int format = 0;
	int width = 0, height = 0, depth = 0;
	int rowPitch = 0, slicePitch = 0;
};

struct PixelBuffer;

// A render target that draws to a slice of a pixel buffer.
struct RenderTexture : RenderTarget
{
	PixelBuffer* owner = nullptr;
	~RenderTexture() override;
};

// One face and mipmap of a texture. Locks go through the hardware buffer entry points; a lock
// takes the whole buffer, which is then the current lock.
struct PixelBuffer : HardwareBuffer
{
	int width = 0, height = 0, depth = 1;
	int format = 0;
	PixelBox currentLock;
	std::vector<RenderTexture*> renderTextures; //by slice, for render target textures

	~PixelBuffer();
	PixelBox Box();
};

// A HardwarePixelBufferSharedPtr handle: managed code deletes each one it is given.
struct PixelBufferHolder
{
	std::shared_ptr<PixelBuffer> buffer;
};

struct Texture
{
	enum Types { Type1D = 1, Type2D = 2, Type3D = 3, CubeMap = 4 };
	enum Usages { AutoMipmap = 256, RenderTargetUsage = 512 };

	Root* root;
	String16 name;
	int type = Type2D;
	bool manual = false;
	bool loaded = false;
	int width = 0, height = 0, depth = 1;
	int srcWidth = 0, srcHeight = 0, srcDepth = 1;
	int format = 0, srcFormat = 0;
	int requestedMipmaps = -1;
	int numMipmaps = 0; //levels below the first
	int usage = 261; //auto mipmap, static write only
	float gamma = 1;
	bool hardwareGamma = false;
	int fsaa = 0;
	std::vector<std::shared_ptr<PixelBuffer>> surfaces; //face * ( numMipmaps + 1 ) + mipmap

	int Faces() const { return type == CubeMap ? 6 : 1; }
	size_t Size() const;
	// Reads the texture's image files (through the root's archives) and fills its surfaces.
	bool Load( std::string& error );
	void Unload();
};

// A TexturePtr handle: managed code deletes each one it is given.
struct TextureHolder
{
	std::shared_ptr<Texture> texture;
};
