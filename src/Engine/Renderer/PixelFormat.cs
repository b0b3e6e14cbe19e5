namespace Engine.Renderer
{
	/// <summary>
	/// The format of pixel data in memory: of textures, pixel boxes, render targets and images.
	/// </summary>
	/// <remarks>
	/// Values cross to the native renderer as ints, so each member has the number of the native
	/// format of the same layout. Packed formats name their components from the most significant
	/// bits down, so in memory (little-endian) R8G8B8 is blue, green, red and A8R8G8B8 is blue,
	/// green, red, alpha.
	/// </remarks>
	public enum PixelFormat
	{
		/// <summary>
		/// 24-bit pixel format, 8 bits for red, green and blue.
		/// </summary>
		R8G8B8 = 10,

		/// <summary>
		/// 32-bit pixel format, 8 bits for alpha, red, green and blue.
		/// </summary>
		A8R8G8B8 = 12,

		/// <summary>
		/// 32-bit pixel format, 8 bits for red, green and blue, 8 bits unused.
		/// </summary>
		X8R8G8B8 = 26,

		/// <summary>
		/// 32-bit pixel format, 8 bits for red, green, blue and alpha.
		/// </summary>
		R8G8B8A8 = 28,

		/// <summary>
		/// Depth texture format (24-bit depth).
		/// </summary>
		Depth24 = 29,

		/// <summary>
		/// 32-bit floating point pixel format, one red channel.
		/// </summary>
		Float32R = 33,
	}
}
