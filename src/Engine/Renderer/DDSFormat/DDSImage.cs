/*
 * Holds a finished texture as one format tag plus an array of surfaces. Each surface is a size and
 * its raw block bytes. DDSImageManager.Generate fills it with one surface per image the compressor
 * produces, and WriteFile passes it on for output.
 */
using Engine.MathEx;

namespace Engine.Renderer.DDSFormat
{
	/// <summary>
	/// A structure represented allows to create the in-memory DDS image of the specified dimensions.
	/// </summary>
	public class DDSImage
	{
		/// <summary>Represents a format type of the <see cref="DDSImage"/> engine structure.</summary>
		public enum FormatTypes
		{
			DXT1,
			DXT3,
			DXT5,
			_3DC,
			A8R8G8B8,
			X8R8G8B8,
			A8B8G8R8,
			X8B8G8R8,
			A1R5G5B5,
			A4R4G4B4,
			R8G8B8,
			R5G6B5,
		}

		/// <summary>
		/// Being a struct, copies of a Surface share its Blocks array, so bytes written through any
		/// copy land in the same stored surface.
		/// </summary>
		public struct Surface
		{
			Vec2I size;
			byte[] blocks;

			public Surface( Vec2I size, byte[] blocks )
			{
				this.size = size;
				this.blocks = blocks;
			}

			public Vec2I Size
			{
				get { return size; }
				set { size = value; }
			}

			public byte[] Blocks
			{
				get { return blocks; }
				set { blocks = value; }
			}
		}

		FormatTypes format;
		Surface[] surfaces;

		public DDSImage( FormatTypes format, Surface[] surfaces )
		{
			this.format = format;
			this.surfaces = surfaces;
		}

		public FormatTypes Format
		{
			get { return format; }
		}

		public Surface[] Surfaces
		{
			get { return surfaces; }
		}
	}
}
