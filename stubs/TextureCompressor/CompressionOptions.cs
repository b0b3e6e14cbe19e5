// Stand-in for the outside texture compressor that DDSImageManager drives (OgreInterop.DO): what to
// compress to.
namespace OgreInterop.DO
{
	internal sealed class CompressionOptions
	{
		internal Format format = Format.DXT1;
		internal Quality quality = Quality.Production;

		public void SetFormat( Format format )
		{
			this.format = format;
		}

		public void SetQuality( Quality quality )
		{
			this.quality = quality;
		}

		public void Dispose()
		{
		}
	}
}
