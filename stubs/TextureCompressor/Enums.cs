// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): the
// option values it names.
namespace OgreInterop.DO
{
	/// <summary>
	/// The output format of the compressor.
	/// </summary>
	internal enum Format
	{
		/// <summary>
		/// Uncompressed 32-bit pixels: blue, green, red, alpha bytes (A8R8G8B8).
		/// </summary>
		RGB,
		/// <summary>
		/// BC1 blocks of 8 bytes, four colours, no alpha.
		/// </summary>
		DXT1,
		/// <summary>
		/// BC1 blocks of 8 bytes; blocks with transparent pixels use the three-colour mode whose
		/// fourth index is transparent.
		/// </summary>
		DXT1a,
		/// <summary>
		/// BC2 blocks of 16 bytes: explicit 4-bit alpha, then a BC1 colour block.
		/// </summary>
		DXT3,
		/// <summary>
		/// BC3 blocks of 16 bytes: interpolated alpha, then a BC1 colour block.
		/// </summary>
		DXT5,
		/// <summary>
		/// BC5 blocks of 16 bytes: red and green, each as an interpolated single-channel block.
		/// </summary>
		BC5,
	}

	/// <summary>
	/// The compression quality.
	/// </summary>
	internal enum Quality
	{
		/// <summary>
		/// Endpoints are fitted along the colours' principal axis and then refined by least
		/// squares; both alpha interpolation modes are tried.
		/// </summary>
		Production,
	}

	/// <summary>
	/// The layout of the input pixels.
	/// </summary>
	internal enum InputFormat
	{
		/// <summary>
		/// 4 bytes a pixel: blue, green, red, alpha.
		/// </summary>
		BGRA_8UB,
	}

	/// <summary>
	/// The kind of texture given to the compressor.
	/// </summary>
	internal enum TextureType
	{
		Texture2D,
	}

	/// <summary>
	/// How the mipmap filter reads past the edges of an image.
	/// </summary>
	internal enum WrapMode
	{
		/// <summary>
		/// Past an edge the image starts again from the other side.
		/// </summary>
		Repeat,
	}
}
