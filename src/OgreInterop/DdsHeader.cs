/*
 * The header of a DDS file as DdsWriter fills it: 124 bytes that follow the magic value, every
 * field a 32-bit little-endian value, with the 32-byte pixel format in the middle. A() gives the
 * header's size, A(stream) writes it.
 */
using System.IO;
using Engine.Renderer.DDSFormat;

namespace OgreInterop
{
	/// <summary>
	/// Defines the <see cref="DdsHeader" />.
	/// </summary>
	internal sealed class DdsHeader
	{
		public uint m_size;
		public uint m_headerFlags;
		public uint m_height;
		public uint m_width;
		public uint m_pitchOrLinearSize;
		public int m_depth;
		public uint m_mipMapCount;
		public int m_reserved1_0;
		public int m_reserved1_1;
		public int m_reserved1_2;
		public int m_reserved1_3;
		public int m_reserved1_4;
		public int m_reserved1_5;
		public int m_reserved1_6;
		public int m_reserved1_7;
		public int m_reserved1_8;
		public int m_reserved1_9;
		public int m_reserved1_10;
		public DdsPixelFormat m_pixelFormat = new DdsPixelFormat();
		public uint m_surfaceFlags;
		public uint m_cubemapFlags;
		public uint m_reserved2_0;
		public uint m_reserved2_1;
		public uint m_reserved2_2;

		/// <summary>
		/// The size of the header in bytes: 124.
		/// </summary>
		public uint A()
		{
			return 124;
		}

		/// <summary>
		/// Writes the header to the stream in file order.
		/// </summary>
		public void A( Stream stream )
		{
			LittleEndianWriter.WriteUInt32LE( stream, m_size );
			LittleEndianWriter.WriteUInt32LE( stream, m_headerFlags );
			LittleEndianWriter.WriteUInt32LE( stream, m_height );
			LittleEndianWriter.WriteUInt32LE( stream, m_width );
			LittleEndianWriter.WriteUInt32LE( stream, m_pitchOrLinearSize );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_depth );
			LittleEndianWriter.WriteUInt32LE( stream, m_mipMapCount );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_0 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_1 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_2 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_3 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_4 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_5 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_6 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_7 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_8 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_9 );
			LittleEndianWriter.WriteUInt32LE( stream, (uint)m_reserved1_10 );
			m_pixelFormat.A( stream );
			LittleEndianWriter.WriteUInt32LE( stream, m_surfaceFlags );
			LittleEndianWriter.WriteUInt32LE( stream, m_cubemapFlags );
			LittleEndianWriter.WriteUInt32LE( stream, m_reserved2_0 );
			LittleEndianWriter.WriteUInt32LE( stream, m_reserved2_1 );
			LittleEndianWriter.WriteUInt32LE( stream, m_reserved2_2 );
		}
	}

	/// <summary>
	/// The 32-byte pixel format inside <see cref="DdsHeader" />.
	/// </summary>
	internal sealed class DdsPixelFormat
	{
		public uint m_size = 32;
		public uint m_flags;
		public uint m_fourCC;
		public uint m_rgbBitCount;
		public uint m_rBitMask;
		public uint m_gBitMask;
		public uint m_bBitMask;
		public uint m_aBitMask;

		const uint FourCC = 0x4;
		const uint AlphaPixels = 0x1;
		const uint Rgb = 0x40;

		static uint MakeFourCC( char a, char b, char c, char d )
		{
			return (uint)a | ( (uint)b << 8 ) | ( (uint)c << 16 ) | ( (uint)d << 24 );
		}

		void SetMasks( uint flags, uint bitCount, uint r, uint g, uint b, uint a )
		{
			m_flags = flags;
			m_rgbBitCount = bitCount;
			m_rBitMask = r;
			m_gBitMask = g;
			m_bBitMask = b;
			m_aBitMask = a;
		}

		/// <summary>
		/// Fills the fields for the image format: a four-character code for the block formats
		/// (3Dc as ATI2), bit count and channel masks for the others.
		/// </summary>
		public void A( DDSImage.FormatTypes format )
		{
			m_size = 32;
			m_flags = 0;
			m_fourCC = 0;
			SetMasks( 0, 0, 0, 0, 0, 0 );

			switch( format )
			{
			case DDSImage.FormatTypes.DXT1:
				m_flags = FourCC;
				m_fourCC = MakeFourCC( 'D', 'X', 'T', '1' );
				break;
			case DDSImage.FormatTypes.DXT3:
				m_flags = FourCC;
				m_fourCC = MakeFourCC( 'D', 'X', 'T', '3' );
				break;
			case DDSImage.FormatTypes.DXT5:
				m_flags = FourCC;
				m_fourCC = MakeFourCC( 'D', 'X', 'T', '5' );
				break;
			case DDSImage.FormatTypes.ThreeDC:
				m_flags = FourCC;
				m_fourCC = MakeFourCC( 'A', 'T', 'I', '2' );
				break;
			case DDSImage.FormatTypes.A8R8G8B8:
				SetMasks( Rgb | AlphaPixels, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, 0xFF000000 );
				break;
			case DDSImage.FormatTypes.X8R8G8B8:
				SetMasks( Rgb, 32, 0x00FF0000, 0x0000FF00, 0x000000FF, 0 );
				break;
			case DDSImage.FormatTypes.A8B8G8R8:
				SetMasks( Rgb | AlphaPixels, 32, 0x000000FF, 0x0000FF00, 0x00FF0000, 0xFF000000 );
				break;
			case DDSImage.FormatTypes.X8B8G8R8:
				SetMasks( Rgb, 32, 0x000000FF, 0x0000FF00, 0x00FF0000, 0 );
				break;
			case DDSImage.FormatTypes.A1R5G5B5:
				SetMasks( Rgb | AlphaPixels, 16, 0x7C00, 0x03E0, 0x001F, 0x8000 );
				break;
			case DDSImage.FormatTypes.A4R4G4B4:
				SetMasks( Rgb | AlphaPixels, 16, 0x0F00, 0x00F0, 0x000F, 0xF000 );
				break;
			case DDSImage.FormatTypes.R8G8B8:
				SetMasks( Rgb, 24, 0x00FF0000, 0x0000FF00, 0x000000FF, 0 );
				break;
			case DDSImage.FormatTypes.R5G6B5:
				SetMasks( Rgb, 16, 0xF800, 0x07E0, 0x001F, 0 );
				break;
			}
		}

		/// <summary>
		/// Writes the pixel format to the stream in file order.
		/// </summary>
		public void A( Stream stream )
		{
			LittleEndianWriter.WriteUInt32LE( stream, m_size );
			LittleEndianWriter.WriteUInt32LE( stream, m_flags );
			LittleEndianWriter.WriteUInt32LE( stream, m_fourCC );
			LittleEndianWriter.WriteUInt32LE( stream, m_rgbBitCount );
			LittleEndianWriter.WriteUInt32LE( stream, m_rBitMask );
			LittleEndianWriter.WriteUInt32LE( stream, m_gBitMask );
			LittleEndianWriter.WriteUInt32LE( stream, m_bBitMask );
			LittleEndianWriter.WriteUInt32LE( stream, m_aBitMask );
		}
	}
}
