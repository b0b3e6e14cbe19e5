// Stand-in for the native renderer: the texture manager, textures and their pixel buffers, render
// textures, pixel boxes and the pixel format utilities. Textures live in system memory: loading
// decodes the image files of the data folder (image.h; compressed DDS files keep their blocks when
// the render system takes DXT textures), creating a texture in code gives zeroed pixels, and the
// mipmaps a texture asks for are made from its first level with a box filter.
#include "texture.h"
#include "image.h"

extern "C" void* OgreRenderSystem_getCapabilities( void* root );

/////////////////////////////////////////////////////////////////////////////////////////////////
// pixel formats

namespace pixel
{
	enum Flags { Alpha = 1, Float = 2, Compressed = 4, Depth = 8 };

	struct Info
	{
		int bytes;
		int flags;
	};

	static const Info infos[ PF_COUNT ] =
	{
		{ 0, 0 }, //unknown
		{ 1, 0 }, { 2, 0 }, { 1, Alpha }, { 1, Alpha }, { 2, Alpha }, //L8, L16, A8, A4L4, BYTE_LA
		{ 2, 0 }, { 2, 0 }, { 2, Alpha }, { 2, Alpha }, //R5G6B5, B5G6R5, A4R4G4B4, A1R5G5B5
		{ 3, 0 }, { 3, 0 }, { 4, Alpha }, { 4, Alpha }, { 4, Alpha }, //R8G8B8, B8G8R8, A8R8G8B8, A8B8G8R8, B8G8R8A8
		{ 4, Alpha }, { 4, Alpha }, //A2R10G10B10, A2B10G10R10
		{ 0, Compressed | Alpha }, { 0, Compressed | Alpha }, { 0, Compressed | Alpha }, //DXT1, DXT2, DXT3
		{ 0, Compressed | Alpha }, { 0, Compressed | Alpha }, //DXT4, DXT5
		{ 6, Float }, { 8, Float | Alpha }, { 12, Float }, { 16, Float | Alpha }, //FLOAT16_RGB(A), FLOAT32_RGB(A)
		{ 4, 0 }, { 4, 0 }, { 4, Alpha }, //X8R8G8B8, X8B8G8R8, R8G8B8A8
		{ 4, Depth }, { 8, Alpha }, { 1, 0 }, //DEPTH, SHORT_RGBA, R3G3B2
		{ 2, Float }, { 4, Float }, { 4, 0 }, { 4, Float }, { 8, Float }, { 6, 0 }, //FLOAT16_R, FLOAT32_R, SHORT_GR, FLOAT16_GR, FLOAT32_GR, SHORT_RGB
		{ 0, Compressed }, { 0, Compressed | Alpha }, { 0, Compressed }, { 0, Compressed | Alpha }, //PVRTC
	};

	static const Info& Get( int format )
	{
		return format > 0 && format < PF_COUNT ? infos[ format ] : infos[ 0 ];
	}

	int ElemBytes( int format ) { return Get( format ).bytes; }
	bool HasAlpha( int format ) { return ( Get( format ).flags & Alpha ) != 0; }
	bool IsFloatingPoint( int format ) { return ( Get( format ).flags & Float ) != 0; }
	bool IsCompressed( int format ) { return ( Get( format ).flags & Compressed ) != 0; }
	bool IsDepth( int format ) { return ( Get( format ).flags & Depth ) != 0; }

	size_t MemorySize( int width, int height, int depth, int format )
	{
		if( format >= PF_DXT1 && format <= PF_DXT5 )
			return (size_t)( ( width + 3 ) / 4 ) * ( ( height + 3 ) / 4 ) * ( format == PF_DXT1 ? 8 : 16 ) * depth;
		if( format >= PF_PVRTC_RGB2 && format <= PF_PVRTC_RGBA4 )
		{
			bool twoBits = format == PF_PVRTC_RGB2 || format == PF_PVRTC_RGBA2;
			return (size_t)( std::max( width, twoBits ? 16 : 8 ) * std::max( height, 8 ) * ( twoBits ? 2 : 4 ) + 7 ) / 8 * depth;
		}
		return (size_t)width * height * depth * ElemBytes( format );
	}

	static float HalfToFloat( uint16_t h )
	{
		int exponent = ( h >> 10 ) & 31, mantissa = h & 1023;
		float value;
		if( exponent == 0 )
			value = std::ldexp( (float)mantissa, -24 );
		else if( exponent == 31 )
			value = mantissa ? NAN : INFINITY;
		else
			value = std::ldexp( (float)( mantissa | 1024 ), exponent - 25 );
		return ( h & 0x8000 ) ? -value : value;
	}

	static uint16_t FloatToHalf( float f )
	{
		uint32_t bits;
		memcpy( &bits, &f, 4 );
		uint16_t sign = (uint16_t)( ( bits >> 16 ) & 0x8000 );
		float a = std::fabs( f );
		if( std::isnan( f ) )
			return sign | 0x7E00;
		if( a >= 65520.0f )
			return sign | 0x7C00;
		if( a < std::ldexp( 1.0f, -14 ) )
			return sign | (uint16_t)std::lround( a * std::ldexp( 1.0f, 24 ) );
		int exponent;
		float m = std::frexp( a, &exponent ); //a = m * 2^exponent, m in [0.5, 1)
		int mantissa = (int)std::lround( ( m * 2 - 1 ) * 1024 );
		if( mantissa == 1024 )
		{
			mantissa = 0;
			exponent++;
		}
		return sign | (uint16_t)( ( exponent + 14 ) << 10 ) | (uint16_t)mantissa;
	}

	static uint32_t ReadBits( const uint8_t* p, int bytes )
	{
		uint32_t v = 0;
		for( int i = 0; i < bytes; i++ )
			v |= (uint32_t)p[ i ] << ( i * 8 );
		return v;
	}

	static void WriteBits( uint8_t* p, int bytes, uint32_t v )
	{
		for( int i = 0; i < bytes; i++ )
			p[ i ] = (uint8_t)( v >> ( i * 8 ) );
	}

	// Packed formats of 1, 2 or 4 bytes: the shift and bit count of red, green, blue and alpha
	// (count 0 where the format lacks the channel).
	struct Packed
	{
		int bytes;
		int shift[ 4 ], bits[ 4 ];
	};

	static bool GetPacked( int format, Packed& p )
	{
		switch( format )
		{
		case PF_R5G6B5: p = { 2, { 11, 5, 0, 0 }, { 5, 6, 5, 0 } }; return true;
		case PF_B5G6R5: p = { 2, { 0, 5, 11, 0 }, { 5, 6, 5, 0 } }; return true;
		case PF_A4R4G4B4: p = { 2, { 8, 4, 0, 12 }, { 4, 4, 4, 4 } }; return true;
		case PF_A1R5G5B5: p = { 2, { 10, 5, 0, 15 }, { 5, 5, 5, 1 } }; return true;
		case PF_R3G3B2: p = { 1, { 5, 2, 0, 0 }, { 3, 3, 2, 0 } }; return true;
		case PF_A2R10G10B10: p = { 4, { 20, 10, 0, 30 }, { 10, 10, 10, 2 } }; return true;
		case PF_A2B10G10R10: p = { 4, { 0, 10, 20, 30 }, { 10, 10, 10, 2 } }; return true;
		}
		return false;
	}

	bool Unpack( int format, const uint8_t* s, float c[ 4 ] )
	{
		image::Layout layout;
		Packed packed;
		if( image::GetLayout( format, layout ) )
		{
			int bytes[ 4 ] = { layout.r, layout.g, layout.b, layout.a };
			for( int i = 0; i < 4; i++ )
				c[ i ] = bytes[ i ] >= 0 ? s[ bytes[ i ] ] / 255.0f : ( i == 3 ? 1.0f : 0.0f );
			return true;
		}
		if( GetPacked( format, packed ) )
		{
			uint32_t v = ReadBits( s, packed.bytes );
			for( int i = 0; i < 4; i++ )
			{
				uint32_t max = ( 1u << packed.bits[ i ] ) - 1;
				c[ i ] = packed.bits[ i ] ? (float)( ( v >> packed.shift[ i ] ) & max ) / max : ( i == 3 ? 1.0f : 0.0f );
			}
			return true;
		}
		const float* f = (const float*)s;
		uint16_t h[ 4 ];
		memcpy( h, s, std::min( ElemBytes( format ), 8 ) );
		c[ 3 ] = 1;
		switch( format )
		{
		case PF_L16: c[ 0 ] = c[ 1 ] = c[ 2 ] = h[ 0 ] / 65535.0f; return true;
		case PF_A4L4: c[ 0 ] = c[ 1 ] = c[ 2 ] = ( s[ 0 ] & 15 ) / 15.0f; c[ 3 ] = ( s[ 0 ] >> 4 ) / 15.0f; return true;
		case PF_FLOAT32_R: c[ 0 ] = c[ 1 ] = c[ 2 ] = f[ 0 ]; return true;
		case PF_FLOAT32_GR: c[ 1 ] = f[ 0 ]; c[ 0 ] = c[ 2 ] = f[ 1 ]; return true;
		case PF_FLOAT32_RGB: c[ 0 ] = f[ 0 ]; c[ 1 ] = f[ 1 ]; c[ 2 ] = f[ 2 ]; return true;
		case PF_FLOAT32_RGBA: memcpy( c, f, 16 ); return true;
		case PF_FLOAT16_R: c[ 0 ] = c[ 1 ] = c[ 2 ] = HalfToFloat( h[ 0 ] ); return true;
		case PF_FLOAT16_GR: c[ 1 ] = HalfToFloat( h[ 0 ] ); c[ 0 ] = c[ 2 ] = HalfToFloat( h[ 1 ] ); return true;
		case PF_FLOAT16_RGB:
		case PF_FLOAT16_RGBA:
			for( int i = 0; i < ( format == PF_FLOAT16_RGB ? 3 : 4 ); i++ )
				c[ i ] = HalfToFloat( h[ i ] );
			return true;
		case PF_SHORT_GR: c[ 0 ] = h[ 0 ] / 65535.0f; c[ 1 ] = h[ 1 ] / 65535.0f; c[ 2 ] = 0; return true;
		case PF_SHORT_RGB:
		case PF_SHORT_RGBA:
			for( int i = 0; i < ( format == PF_SHORT_RGB ? 3 : 4 ); i++ )
				c[ i ] = h[ i ] / 65535.0f;
			return true;
		}
		return false;
	}

	static uint32_t Quantize( float v, uint32_t max )
	{
		return (uint32_t)std::lround( std::min( std::max( v, 0.0f ), 1.0f ) * max );
	}

	bool Pack( const float c[ 4 ], int format, uint8_t* d )
	{
		image::Layout layout;
		Packed packed;
		if( image::GetLayout( format, layout ) )
		{
			//luminance formats keep red
			int bytes[ 4 ] = { layout.r, layout.g, layout.b, layout.a };
			for( int i = 3; i >= 0; i-- )
				if( bytes[ i ] >= 0 )
					d[ bytes[ i ] ] = (uint8_t)Quantize( c[ i ], 255 );
			//the unused byte of X formats is full
			if( layout.a < 0 && layout.bytes == 4 )
				d[ 6 - layout.r - layout.g - layout.b ] = 255;
			return true;
		}
		if( GetPacked( format, packed ) )
		{
			uint32_t v = 0;
			for( int i = 0; i < 4; i++ )
				if( packed.bits[ i ] )
					v |= Quantize( c[ i ], ( 1u << packed.bits[ i ] ) - 1 ) << packed.shift[ i ];
			WriteBits( d, packed.bytes, v );
			return true;
		}
		float* f = (float*)d;
		uint16_t h[ 4 ];
		switch( format )
		{
		case PF_L16: h[ 0 ] = (uint16_t)Quantize( c[ 0 ], 65535 ); memcpy( d, h, 2 ); return true;
		case PF_A4L4: d[ 0 ] = (uint8_t)( Quantize( c[ 0 ], 15 ) | ( Quantize( c[ 3 ], 15 ) << 4 ) ); return true;
		case PF_FLOAT32_R: f[ 0 ] = c[ 0 ]; return true;
		case PF_FLOAT32_GR: f[ 0 ] = c[ 1 ]; f[ 1 ] = c[ 0 ]; return true;
		case PF_FLOAT32_RGB: memcpy( f, c, 12 ); return true;
		case PF_FLOAT32_RGBA: memcpy( f, c, 16 ); return true;
		case PF_FLOAT16_R: h[ 0 ] = FloatToHalf( c[ 0 ] ); memcpy( d, h, 2 ); return true;
		case PF_FLOAT16_GR: h[ 0 ] = FloatToHalf( c[ 1 ] ); h[ 1 ] = FloatToHalf( c[ 0 ] ); memcpy( d, h, 4 ); return true;
		case PF_FLOAT16_RGB:
		case PF_FLOAT16_RGBA:
			for( int i = 0; i < 4; i++ )
				h[ i ] = FloatToHalf( c[ i ] );
			memcpy( d, h, ElemBytes( format ) );
			return true;
		case PF_SHORT_GR:
		case PF_SHORT_RGB:
		case PF_SHORT_RGBA:
			for( int i = 0; i < 4; i++ )
				h[ i ] = (uint16_t)Quantize( c[ i ], 65535 );
			memcpy( d, h, ElemBytes( format ) );
			return true;
		}
		return false;
	}

	// Converts count pixels; false if either format cannot be converted.
	static bool Convert( const uint8_t* source, int sourceFormat, uint8_t* dest, int destFormat, size_t count )
	{
		if( sourceFormat == destFormat )
		{
			memcpy( dest, source, count * ElemBytes( sourceFormat ) );
			return ElemBytes( sourceFormat ) != 0;
		}
		int sourceBytes = ElemBytes( sourceFormat ), destBytes = ElemBytes( destFormat );
		float c[ 4 ];
		for( size_t i = 0; i < count; i++ )
		{
			if( !Unpack( sourceFormat, source + i * sourceBytes, c ) || !Pack( c, destFormat, dest + i * destBytes ) )
				return false;
		}
		return true;
	}

	// Scales a 2D image of an uncompressed format: a box filter for 8-bit channels, nearest
	// pixels otherwise.
	static void Scale( const uint8_t* source, int width, int height, int format, uint8_t* dest, int newWidth, int newHeight )
	{
		image::Layout layout;
		if( image::GetLayout( format, layout ) && image::Scale( source, width, height, format, dest, newWidth, newHeight, 3 ) )
			return;
		int bytes = ElemBytes( format );
		for( int y = 0; y < newHeight; y++ )
			for( int x = 0; x < newWidth; x++ )
				memcpy( dest + ( (size_t)y * newWidth + x ) * bytes,
					source + ( (size_t)( y * height / newHeight ) * width + x * width / newWidth ) * bytes, bytes );
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// the render system's formats

static const RenderSystemCapabilities& Capabilities( Root* root )
{
	return *(RenderSystemCapabilities*)OgreRenderSystem_getCapabilities( root );
}

// The format a texture of the requested format gets: compressed formats need DXT support and
// float formats float texture support (else 8-bit ARGB), 24-bit and byte-order variants are stored
// as 32-bit ARGB, compressed formats cannot be rendered to.
static int NativeFormat( Root* root, int type, int format, int usage )
{
	using namespace pixel;
	const RenderSystemCapabilities& caps = Capabilities( root );
	bool dxt = caps.bools[ 12 ], floatTextures = caps.bools[ 22 ];
	if( IsCompressed( format ) && ( !dxt || ( usage & Texture::RenderTargetUsage ) ) )
		return PF_A8R8G8B8;
	if( IsFloatingPoint( format ) && !floatTextures )
		return PF_A8R8G8B8;
	switch( format )
	{
	case PF_R8G8B8:
	case PF_B8G8R8:
	case PF_X8B8G8R8:
		return PF_X8R8G8B8;
	case PF_A8B8G8R8:
	case PF_B8G8R8A8:
	case PF_R8G8B8A8:
		return PF_A8R8G8B8;
	case PF_DXT2:
		return PF_DXT3;
	case PF_DXT4:
		return PF_DXT5;
	case PF_UNKNOWN:
	case PF_PVRTC_RGB2:
	case PF_PVRTC_RGBA2:
	case PF_PVRTC_RGB4:
	case PF_PVRTC_RGBA4:
		return PF_A8R8G8B8;
	}
	return format >= 0 && format < PF_COUNT ? format : PF_A8R8G8B8;
}

static int NumElemBits( int format )
{
	return pixel::IsCompressed( format ) ? ( format == pixel::PF_DXT1 ? 4 : 8 ) * 4 : pixel::ElemBytes( format ) * 8;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// pixel buffers and render textures

RenderTexture::~RenderTexture()
{
	if( owner )
	{
		auto& list = owner->renderTextures;
		std::replace( list.begin(), list.end(), this, (RenderTexture*)nullptr );
	}
}

PixelBuffer::~PixelBuffer()
{
	for( RenderTexture* renderTexture : renderTextures )
	{
		if( renderTexture )
		{
			renderTexture->owner = nullptr;
			delete renderTexture;
		}
	}
}

PixelBox PixelBuffer::Box()
{
	PixelBox box;
	box.data = data.data();
	box.format = format;
	box.width = width;
	box.height = height;
	box.depth = depth;
	box.rowPitch = width;
	box.slicePitch = width * height;
	return box;
}

static std::shared_ptr<PixelBuffer> CreatePixelBuffer( Texture* texture, int face, int mipmap, int width, int height, int depth )
{
	auto buffer = std::make_shared<PixelBuffer>();
	buffer->kind = HardwareBuffer::Pixel;
	buffer->usage = texture->usage;
	buffer->shadowBuffer = false;
	buffer->width = width;
	buffer->height = height;
	buffer->depth = depth;
	buffer->format = texture->format;
	buffer->data.assign( pixel::MemorySize( width, height, depth, texture->format ), 0 );
	if( texture->usage & Texture::RenderTargetUsage )
	{
		for( int slice = 0; slice < depth; slice++ )
		{
			RenderTexture* target = new RenderTexture();
			target->root = texture->root;
			target->kind = RenderTarget::Texture;
			std::string suffix = "/" + std::to_string( face ) + "/" + std::to_string( mipmap ) + "/" + std::to_string( slice );
			target->name = texture->name + String16( suffix.begin(), suffix.end() );
			target->width = width;
			target->height = height;
			target->owner = buffer.get();
			buffer->renderTextures.push_back( target );
			texture->root->renderTargets.push_back( target );
		}
	}
	return buffer;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// textures

size_t Texture::Size() const
{
	return loaded ? Faces() * pixel::MemorySize( width, height, depth, format ) : 0;
}

static int MaxMipmaps( int width, int height, int depth )
{
	int count = 0;
	for( int size = std::max( width, std::max( height, depth ) ); size > 1; size /= 2 )
		count++;
	return count;
}

static int MipmapExtent( int size, int mipmap )
{
	return std::max( size >> mipmap, 1 );
}

// Allocates the surfaces of every face and mipmap, zeroed.
static void CreateSurfaces( Texture* texture )
{
	texture->surfaces.clear();
	for( int face = 0; face < texture->Faces(); face++ )
		for( int mipmap = 0; mipmap <= texture->numMipmaps; mipmap++ )
			texture->surfaces.push_back( CreatePixelBuffer( texture, face, mipmap, MipmapExtent( texture->width, mipmap ),
				MipmapExtent( texture->height, mipmap ), MipmapExtent( texture->depth, mipmap ) ) );
}

namespace
{
	// A level of an image file: the pixels of one mipmap.
	struct Level
	{
		int width, height, format;
		std::vector<uint8_t> pixels;
	};

	uint32_t Read32( const uint8_t* p )
	{
		return (uint32_t)p[ 0 ] | ( (uint32_t)p[ 1 ] << 8 ) | ( (uint32_t)p[ 2 ] << 16 ) | ( (uint32_t)p[ 3 ] << 24 );
	}

	// The blocks of each level of a DXT1/3/5 DDS file; false if the file is not one.
	bool ReadCompressedDDS( const std::vector<uint8_t>& data, std::vector<Level>& levels )
	{
		if( data.size() < 128 || Read32( data.data() ) != 0x20534444 || !( Read32( data.data() + 80 ) & 0x4 ) )
			return false;
		if( Read32( data.data() + 112 ) & ( 0x200 | 0x200000 ) ) //cube maps and volumes
			return false;
		int format;
		switch( Read32( data.data() + 84 ) )
		{
		case 0x31545844: format = pixel::PF_DXT1; break;
		case 0x33545844: format = pixel::PF_DXT3; break;
		case 0x35545844: format = pixel::PF_DXT5; break;
		default: return false;
		}
		int height = (int)Read32( data.data() + 12 ), width = (int)Read32( data.data() + 16 );
		int count = std::max( (int)Read32( data.data() + 28 ), 1 );
		size_t offset = 128;
		for( int mipmap = 0; mipmap < count; mipmap++ )
		{
			Level level = { MipmapExtent( width, mipmap ), MipmapExtent( height, mipmap ), format };
			size_t size = pixel::MemorySize( level.width, level.height, 1, format );
			if( offset + size > data.size() )
				return mipmap > 0;
			level.pixels.assign( data.begin() + offset, data.begin() + offset + size );
			offset += size;
			levels.push_back( std::move( level ) );
		}
		return true;
	}

	// Brightens 8-bit colour by gamma, scaled down where a channel would pass 255 (alpha stays).
	void ApplyGamma( Level& level, float gamma )
	{
		image::Layout layout;
		if( gamma == 1 || !image::GetLayout( level.format, layout ) || layout.bytes < 3 )
			return;
		for( size_t i = 0; i < (size_t)level.width * level.height; i++ )
		{
			uint8_t* p = &level.pixels[ i * layout.bytes ];
			float c[ 3 ] = { p[ layout.r ] * gamma, p[ layout.g ] * gamma, p[ layout.b ] * gamma };
			float scale = 1;
			for( float v : c )
				if( v > 255 )
					scale = std::min( scale, 255 / v );
			p[ layout.r ] = (uint8_t)( c[ 0 ] * scale );
			p[ layout.g ] = (uint8_t)( c[ 1 ] * scale );
			p[ layout.b ] = (uint8_t)( c[ 2 ] * scale );
		}
	}

	std::string Extension( const std::string& name )
	{
		size_t dot = name.find_last_of( '.' );
		std::string result = dot == std::string::npos ? std::string() : name.substr( dot + 1 );
		for( char& c : result )
			c = (char)std::tolower( (unsigned char)c );
		return result;
	}
}

bool Texture::Load( std::string& error )
{
	if( manual )
	{
		//a texture made in code has nothing to load its pixels from
		CreateSurfaces( this );
		loaded = true;
		return true;
	}

	//a cube map other than a DDS file is six files: name_rt.ext, _lf, _up, _dn, _fr, _bk
	std::string fileName = Utf16To8( name );
	std::string extension = Extension( fileName );
	std::vector<std::string> files;
	if( type == CubeMap && extension != "dds" )
	{
		std::string base = extension.empty() ? fileName : fileName.substr( 0, fileName.size() - extension.size() - 1 );
		for( const char* suffix : { "_rt", "_lf", "_up", "_dn", "_fr", "_bk" } )
			files.push_back( base + suffix + ( extension.empty() ? "" : "." + extension ) );
	}
	else
		files.push_back( fileName );

	bool dxt = Capabilities( root ).bools[ 12 ];
	std::vector<std::vector<Level>> faces;
	for( const std::string& file : files )
	{
		std::vector<uint8_t> data;
		if( !root->ReadResource( Utf8To16( file ), data ) )
		{
			error = "Cannot locate resource " + file + ".";
			return false;
		}
		std::vector<Level> levels;
		if( !( dxt && Extension( file ) == "dds" && ReadCompressedDDS( data, levels ) ) )
		{
			image::Image decoded;
			if( !image::Decode( data.data(), data.size(), file, decoded, error ) )
			{
				error = "Unable to load \"" + file + "\": " + error;
				return false;
			}
			levels.push_back( { decoded.width, decoded.height, decoded.format, std::move( decoded.pixels ) } );
			ApplyGamma( levels[ 0 ], gamma );
		}
		if( !faces.empty() && ( levels[ 0 ].width != faces[ 0 ][ 0 ].width || levels[ 0 ].height != faces[ 0 ][ 0 ].height ) )
		{
			error = "Cube map faces of \"" + fileName + "\" differ in size.";
			return false;
		}
		faces.push_back( std::move( levels ) );
	}

	const Level& first = faces[ 0 ][ 0 ];
	srcWidth = width = first.width;
	srcHeight = height = first.height;
	srcDepth = depth = 1;
	srcFormat = first.format;
	format = NativeFormat( root, type, srcFormat, usage );
	int fileMipmaps = (int)faces[ 0 ].size() - 1;
	if( fileMipmaps > 0 )
	{
		//the mipmaps of the file come first
		numMipmaps = fileMipmaps;
		usage &= ~AutoMipmap;
	}
	else if( pixel::IsCompressed( format ) )
		numMipmaps = 0;
	else
	{
		int requested = requestedMipmaps < 0 ? root->defaultNumMipmaps : requestedMipmaps;
		numMipmaps = std::min( requested, MaxMipmaps( width, height, depth ) );
	}

	CreateSurfaces( this );
	for( int face = 0; face < Faces(); face++ )
	{
		for( int mipmap = 0; mipmap <= numMipmaps; mipmap++ )
		{
			PixelBuffer* buffer = surfaces[ face * ( numMipmaps + 1 ) + mipmap ].get();
			if( mipmap < (int)faces[ face ].size() )
			{
				const Level& level = faces[ face ][ mipmap ];
				if( level.format == format )
					buffer->data = level.pixels;
				else if( !pixel::Convert( level.pixels.data(), level.format, buffer->data.data(), format, (size_t)level.width * level.height ) )
				{
					error = "Unable to convert the pixels of \"" + fileName + "\".";
					surfaces.clear();
					return false;
				}
			}
			else
			{
				PixelBuffer* previous = surfaces[ face * ( numMipmaps + 1 ) + mipmap - 1 ].get();
				pixel::Scale( previous->data.data(), previous->width, previous->height, format, buffer->data.data(),
					buffer->width, buffer->height );
			}
		}
	}
	loaded = true;
	return true;
}

void Texture::Unload()
{
	surfaces.clear();
	loaded = false;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// texture manager

static Root* R( void* p ) { return (Root*)p; }
static Texture* T( void* holder ) { return ( (TextureHolder*)holder )->texture.get(); }

static void* Hold( const std::shared_ptr<Texture>& texture )
{
	return texture ? new TextureHolder{ texture } : nullptr;
}

// Returns an existing texture (loading it again if it was unloaded), else loads it from its file.
EXPORT void* OgreTextureManager_load( void* rootPointer, const char16_t* name, int type, int numMipmaps, float gamma )
{
	Root* root = R( rootPointer );
	String16 key = ToString16( name );
	std::string error;
	auto it = root->textures.find( key );
	if( it != root->textures.end() )
	{
		Texture* texture = it->second.get();
		if( !texture->loaded && !texture->Load( error ) )
		{
			root->Log( u"Texture: " + Utf8To16( error ), 3 );
			return nullptr;
		}
		return Hold( it->second );
	}

	auto texture = std::make_shared<Texture>();
	texture->root = root;
	texture->name = key;
	texture->type = type;
	texture->requestedMipmaps = numMipmaps;
	texture->gamma = gamma;
	if( !texture->Load( error ) )
	{
		root->Log( u"Texture: " + Utf8To16( error ), 3 );
		return nullptr;
	}
	root->textures[ key ] = texture;
	root->Log( u"Texture: " + key + u": Loading " + Utf8To16( std::to_string( texture->Faces() ) ) + u" faces(" +
		Utf8To16( std::to_string( texture->width ) ) + u"x" + Utf8To16( std::to_string( texture->height ) ) + u")" );
	return Hold( texture );
}

EXPORT void* OgreTextureManager_createManual( void* rootPointer, const char16_t* name, int type, int width, int height,
	int depth, int numMipmaps, int format, int usage, B8 hardwareGammaCorrection, int fsaa )
{
	Root* root = R( rootPointer );
	String16 key = ToString16( name );
	if( root->textures.count( key ) )
	{
		root->Log( u"Resource with the name " + key + u" already exists.", 3 );
		return nullptr;
	}
	if( width <= 0 || height <= 0 || depth <= 0 )
	{
		root->Log( u"Texture: " + key + u": invalid size.", 3 );
		return nullptr;
	}

	auto texture = std::make_shared<Texture>();
	texture->root = root;
	texture->name = key;
	texture->manual = true;
	texture->type = type;
	texture->srcWidth = texture->width = width;
	texture->srcHeight = texture->height = height;
	texture->srcDepth = texture->depth = type == Texture::Type3D ? depth : 1;
	texture->srcFormat = format;
	texture->format = NativeFormat( root, type, format, usage );
	texture->usage = usage;
	texture->requestedMipmaps = numMipmaps;
	int requested = numMipmaps < 0 ? root->defaultNumMipmaps : numMipmaps;
	texture->numMipmaps = std::min( requested, MaxMipmaps( width, height, texture->depth ) );
	texture->hardwareGamma = hardwareGammaCorrection != 0;
	texture->fsaa = fsaa;
	std::string error;
	texture->Load( error );
	root->textures[ key ] = texture;
	return Hold( texture );
}

EXPORT void* OgreTextureManager_getByName( void* rootPointer, const char16_t* name )
{
	Root* root = R( rootPointer );
	auto it = root->textures.find( ToString16( name ) );
	return it != root->textures.end() ? Hold( it->second ) : nullptr;
}

EXPORT BOOLRET OgreTextureManager_exists( void* root, const char16_t* name )
{
	return RB( R( root )->textures.count( ToString16( name ) ) != 0 );
}

EXPORT void OgreTextureManager_unload( void* root, void* holder )
{
	T( holder )->Unload();
}

// Takes the texture out of the manager; handles still held keep it alive.
EXPORT void OgreTextureManager_remove( void* rootPointer, void* holder )
{
	Root* root = R( rootPointer );
	Texture* texture = T( holder );
	auto it = root->textures.find( texture->name );
	if( it != root->textures.end() && it->second.get() == texture )
		root->textures.erase( it );
}

EXPORT void OgreTextureManager_unloadAll( void* root, B8 reloadableOnly )
{
	for( auto& entry : R( root )->textures )
		if( !reloadableOnly || !entry.second->manual )
			entry.second->Unload();
}

EXPORT BOOLRET OgreTextureManager_isFormatSupported( void* root, int type, int format, int usage )
{
	return RB( NativeFormat( R( root ), type, format, usage ) == format );
}

// The format the texture would get keeps at least the bits of the one asked for.
EXPORT BOOLRET OgreTextureManager_isEquivalentFormatSupported( void* root, int type, int format, int usage )
{
	return RB( NumElemBits( NativeFormat( R( root ), type, format, usage ) ) >= NumElemBits( format ) );
}

EXPORT void OgreTextureManager_getStatistics( void* root, uint32_t* totalCount, uint32_t* totalSize, uint32_t* loadedCount,
	uint32_t* loadedSize, uint32_t* compressedLoadedCount, uint32_t* compressedLoadedSize, uint32_t* uncompressedLoadedCount,
	uint32_t* uncompressedLoadedSize, uint32_t* manuallyCreatedCount, uint32_t* manuallyCreatedSize, uint32_t* renderTargetCount,
	uint32_t* renderTargetSize )
{
	uint32_t* values[] = { totalCount, totalSize, loadedCount, loadedSize, compressedLoadedCount, compressedLoadedSize,
		uncompressedLoadedCount, uncompressedLoadedSize, manuallyCreatedCount, manuallyCreatedSize, renderTargetCount, renderTargetSize };
	for( uint32_t* value : values )
		*value = 0;
	auto add = []( uint32_t* count, uint32_t* size, const Texture& texture )
	{
		( *count )++;
		*size += (uint32_t)texture.Size();
	};
	for( auto& entry : R( root )->textures )
	{
		const Texture& texture = *entry.second;
		add( totalCount, totalSize, texture );
		if( texture.loaded )
		{
			add( loadedCount, loadedSize, texture );
			if( pixel::IsCompressed( texture.format ) )
				add( compressedLoadedCount, compressedLoadedSize, texture );
			else
				add( uncompressedLoadedCount, uncompressedLoadedSize, texture );
		}
		if( texture.usage & Texture::RenderTargetUsage )
			add( renderTargetCount, renderTargetSize, texture );
		else if( texture.manual )
			add( manuallyCreatedCount, manuallyCreatedSize, texture );
	}
}

EXPORT int OgreTextureManager_getAllTexturesCount( void* root )
{
	return (int)R( root )->textures.size();
}

// Fills the list with the names of the textures (fresh strings that managed code frees).
EXPORT void OgreTextureManager_getAllTextures( void* root, void** list, int count )
{
	int n = 0;
	for( auto& entry : R( root )->textures )
	{
		if( n >= count )
			break;
		list[ n++ ] = OutString( entry.first );
	}
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// texture handles

EXPORT void OgreTexturePtr_Delete( void* holder ) { delete (TextureHolder*)holder; }
EXPORT void* OgreTexturePtr_getName( void* holder ) { return OutString( T( holder )->name ); }

EXPORT void OgreTexturePtr_getWidthAndHeight( void* holder, int* width, int* height )
{
	*width = T( holder )->width;
	*height = T( holder )->height;
}

EXPORT void OgreTexturePtr_getSrcWidthAndHeight( void* holder, int* width, int* height )
{
	*width = T( holder )->srcWidth;
	*height = T( holder )->srcHeight;
}

EXPORT int OgreTexturePtr_getFormat( void* holder ) { return T( holder )->format; }
EXPORT int OgreTexturePtr_getSrcFormat( void* holder ) { return T( holder )->srcFormat; }
EXPORT int OgreTexturePtr_getNumMipmaps( void* holder ) { return T( holder )->numMipmaps; }
EXPORT int OgreTexturePtr_getSize( void* holder ) { return (int)T( holder )->Size(); }
EXPORT int OgreTexturePtr_getUsage( void* holder ) { return T( holder )->usage; }
EXPORT int OgreTexturePtr_getTextureType( void* holder ) { return T( holder )->type; }
EXPORT int OgreTexturePtr_getDepth( void* holder ) { return T( holder )->depth; }
EXPORT BOOLRET OgreTexturePtr_isLoaded( void* holder ) { return RB( T( holder )->loaded ); }
// A texture made in code has no loader to make its pixels again.
EXPORT BOOLRET OgreTexturePtr_isReloadable( void* holder ) { return RB( !T( holder )->manual ); }
EXPORT void OgreTexturePtr_unload( void* holder ) { T( holder )->Unload(); }

// Loads the texture if it is not loaded.
EXPORT void OgreTexturePtr_touch( void* holder )
{
	Texture* texture = T( holder );
	std::string error;
	if( !texture->loaded && !texture->Load( error ) )
		texture->root->Log( u"Texture: " + Utf8To16( error ), 3 );
}

// Unloads and loads the texture; the error (a fresh string) when that fails.
EXPORT BOOLRET OgreTexturePtr_reload( void* holder, void** error )
{
	Texture* texture = T( holder );
	texture->Unload();
	std::string text;
	bool result = texture->Load( text );
	*error = result ? nullptr : OutString( Utf8To16( text ) );
	return RB( result );
}

// A new handle of the buffer of a face and mipmap, or NULL when there is none.
EXPORT void* OgreTexturePtr_getBuffer( void* holder, int face, int mipmap )
{
	Texture* texture = T( holder );
	if( !texture->loaded || face < 0 || face >= texture->Faces() || mipmap < 0 || mipmap > texture->numMipmaps )
		return nullptr;
	return new PixelBufferHolder{ texture->surfaces[ face * ( texture->numMipmaps + 1 ) + mipmap ] };
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// pixel buffer handles, render textures, pixel boxes

static PixelBuffer* P( void* holder ) { return ( (PixelBufferHolder*)holder )->buffer.get(); }

EXPORT void OgreHardwarePixelBufferSharedPtr_Delete( void* holder ) { delete (PixelBufferHolder*)holder; }
EXPORT void* OgreHardwarePixelBufferSharedPtr_castToHardwareBuffer( void* holder ) { return static_cast<HardwareBuffer*>( P( holder ) ); }

// The render texture of a slice; NULL unless the texture is a render target.
EXPORT void* OgreHardwarePixelBufferSharedPtr_getRenderTarget( void* holder, int slice )
{
	PixelBuffer* buffer = P( holder );
	return slice >= 0 && slice < (int)buffer->renderTextures.size() ? buffer->renderTextures[ slice ] : nullptr;
}

// The box of the current lock: the whole buffer while it is locked, no data otherwise.
EXPORT void* OgreHardwarePixelBufferSharedPtr_getCurrentLock( void* holder )
{
	PixelBuffer* buffer = P( holder );
	buffer->currentLock = buffer->Box();
	if( !buffer->locked )
		buffer->currentLock.data = nullptr;
	return &buffer->currentLock;
}

// Copies the buffer's pixels into the box, converting the format and scaling to the box's size.
EXPORT void OgreHardwarePixelBufferSharedPtr_blitToMemory( void* holder, void* destinationPointer )
{
	PixelBuffer* buffer = P( holder );
	PixelBox* destination = (PixelBox*)destinationPointer;
	if( !destination || !destination->data )
		return;
	PixelBox source = buffer->Box();
	std::vector<uint8_t> scaled;
	if( destination->width != source.width || destination->height != source.height )
	{
		if( pixel::IsCompressed( source.format ) )
			return;
		scaled.resize( pixel::MemorySize( destination->width, destination->height, 1, source.format ) );
		pixel::Scale( (const uint8_t*)source.data, source.width, source.height, source.format, scaled.data(),
			destination->width, destination->height );
		source.data = scaled.data();
		source.width = source.rowPitch = destination->width;
		source.height = destination->height;
	}
	if( pixel::IsCompressed( source.format ) || pixel::IsCompressed( destination->format ) )
	{
		if( source.format == destination->format )
			memcpy( destination->data, source.data, pixel::MemorySize( source.width, source.height, 1, source.format ) );
		return;
	}
	int sourceBytes = pixel::ElemBytes( source.format ), destinationBytes = pixel::ElemBytes( destination->format );
	for( int y = 0; y < source.height; y++ )
		pixel::Convert( (const uint8_t*)source.data + (size_t)y * source.rowPitch * sourceBytes, source.format,
			(uint8_t*)destination->data + (size_t)y * destination->rowPitch * destinationBytes, destination->format, source.width );
}

EXPORT void* OgreRenderTexture_castToRenderTarget( void* renderTexture )
{
	return static_cast<RenderTarget*>( (RenderTexture*)renderTexture );
}

EXPORT void OgrePixelBox_getData( void* boxPointer, void** data, int* format, int* rowPitch, int* slicePitch )
{
	PixelBox* box = (PixelBox*)boxPointer;
	*data = box->data;
	*format = box->format;
	*rowPitch = box->rowPitch;
	*slicePitch = box->slicePitch;
}

/////////////////////////////////////////////////////////////////////////////////////////////////
// pixel utilities

EXPORT int OgrePixelUtil_getNumElemBytes( int format ) { return pixel::ElemBytes( format ); }
EXPORT BOOLRET OgrePixelUtil_hasAlpha( int format ) { return RB( pixel::HasAlpha( format ) ); }
EXPORT BOOLRET OgrePixelUtil_isFloatingPoint( int format ) { return RB( pixel::IsFloatingPoint( format ) ); }
EXPORT BOOLRET OgrePixelUtil_isCompressed( int format ) { return RB( pixel::IsCompressed( format ) ); }
EXPORT BOOLRET OgrePixelUtil_isDepth( int format ) { return RB( pixel::IsDepth( format ) ); }

// Formats that cannot be read pixel by pixel (compressed, depth) give transparent black.
EXPORT void OgrePixelUtil_unpackColour( float* r, float* g, float* b, float* a, int format, const void* source )
{
	float c[ 4 ] = { 0, 0, 0, 0 };
	if( !pixel::Unpack( format, (const uint8_t*)source, c ) )
		c[ 0 ] = c[ 1 ] = c[ 2 ] = c[ 3 ] = 0;
	*r = c[ 0 ];
	*g = c[ 1 ];
	*b = c[ 2 ];
	*a = c[ 3 ];
}
