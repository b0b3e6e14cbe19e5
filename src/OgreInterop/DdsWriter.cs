/*
 * Builds a DDS header from the first surface's size, the pixel format and the number of surfaces,
 * then writes the magic value, the header and each surface's raw bytes to the stream in that
 * order. Surface 0 supplies the width and height, so Surfaces must hold at least one entry. Every
 * later surface is written after it as the next mip level, with no check of its size. Header
 * fields that are not used are set to zero explicitly, and DdsHeader writes itself through its own
 * A method.
 */
using Engine.Renderer.DDSFormat;
using System.IO;

namespace OgreInterop
{
	/// <summary>
	/// Defines the <see cref="DdsWriter" />.
	/// </summary>
	internal static class DdsWriter
    {
		/// <summary>
		/// Saves to stream.
		/// </summary>
		/// <param name="stream">The stream.</param>
		/// <param name="image">The image.</param>
		public static void Save(Stream stream, DDSImage image)
        {
            var header = new DdsHeader();
            // Only these block-compressed formats get a linear size below; every other format goes
            // through the bytes-per-pixel switch and gets a row pitch.
            bool compressed = (image.Format == DDSImage.FormatTypes.DXT1) || (image.Format == DDSImage.FormatTypes.DXT3) || (image.Format == DDSImage.FormatTypes.DXT5) || (image.Format == DDSImage.FormatTypes.ThreeDC);
            var width = image.Surfaces[0].Size.X;
            var height = image.Surfaces[0].Size.Y;
            int mipCount = image.Surfaces.Length;

            // Compose image header.
            header.m_size = header.A();

            // Caps | Height | Width | PixelFormat
            header.m_headerFlags = 0x1007u;

            if (compressed)
            {
                // LinearSize
                header.m_headerFlags |= 0x80000u;
            }
            else
            {
                // Pitch
                header.m_headerFlags |= 0x8u;
            }

            if (mipCount > 1)
            {
                // MipMapCount
                header.m_headerFlags |= 0x20000u;
            }

            header.m_height = (uint)height;
            header.m_width = (uint)width;

            if (compressed)
            {
                // Blocks cover 4x4 pixels and partial blocks round up: a 10x6 image gives 3*2 = 6
                // blocks, so 48 bytes for DXT1 and 96 bytes for the 16-byte block formats.
                var blockCount = ((width + 3) / 4) * ((height + 3) / 4);
                var blockSize = (image.Format == DDSImage.FormatTypes.DXT1) ? 8 : 16;
                header.m_pitchOrLinearSize = (uint)(blockCount * blockSize);
            }
            else
            {
                // A format not listed in the switch keeps 0 here, which makes the pitch 0.
                var bytesPerPixel = 0;

                switch (image.Format)
                {
                    case DDSImage.FormatTypes.A8R8G8B8:
                    case DDSImage.FormatTypes.X8R8G8B8:
                    case DDSImage.FormatTypes.A8B8G8R8:
                    case DDSImage.FormatTypes.X8B8G8R8:
                        {
                            bytesPerPixel = 4;
                        }
                        break;
                    case DDSImage.FormatTypes.A1R5G5B5:
                    case DDSImage.FormatTypes.A4R4G4B4:
                    case DDSImage.FormatTypes.R5G6B5:
                        {
                            bytesPerPixel = 2;
                        }
                        break;
                    case DDSImage.FormatTypes.R8G8B8:
                        {
                            bytesPerPixel = 3;
                        }
                        break;
                }
                // The pitch is one row's bytes with no padding; for example, 256 pixels at 4 bytes
                // each gives 1024.
                header.m_pitchOrLinearSize = (uint)(header.m_width * bytesPerPixel);
            }

            header.m_depth = 0;
            // A single surface records 0 here, which matches leaving the MipMapCount header flag
            // unset above.
            header.m_mipMapCount = (mipCount == 1) ? 0u : (uint)mipCount;
            header.m_reserved1_0 = 0;
            header.m_reserved1_1 = 0;
            header.m_reserved1_2 = 0;
            header.m_reserved1_3 = 0;
            header.m_reserved1_4 = 0;
            header.m_reserved1_5 = 0;
            header.m_reserved1_6 = 0;
            header.m_reserved1_7 = 0;
            header.m_reserved1_8 = 0;
            header.m_reserved1_9 = 0;
            header.m_reserved1_10 = 0;
            header.m_pixelFormat.A(image.Format);
            // Texture
            header.m_surfaceFlags = 0x1000u;

            // The mipmap and complex surface flags are added only with a second surface, which
            // keeps them in step with the MipMapCount header flag.
            if (mipCount > 1)
            {
                // Mipmap | Complex
                header.m_surfaceFlags |= (0x400000u | 0x8u);
            }

            header.m_cubemapFlags = 0u;
            header.m_reserved2_0 = 0u;
            header.m_reserved2_1 = 0u;
            header.m_reserved2_2 = 0u;

            // Save the destination image.
            LittleEndianWriter.WriteUInt32LE(stream, 0x20534444u);
            // The header must come right after the magic value, and the surface bytes must follow
            // in the array's order, because readers take mip levels in sequence.
            header.A(stream);

            for (var index = 0; index < mipCount; index++)
            {
                var surface = image.Surfaces[index];
                stream.Write(surface.Blocks, 0, surface.Blocks.Length);
            }
        }
    }
}
