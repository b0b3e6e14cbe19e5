/*
 * Hands out the image that GuiRenderer draws as the watermark. The image itself is not part of this
 * library, so a blank placeholder stands in for it, as for any missing art: a white texture made in
 * memory on the first call, whose name each later call returns.
 */
using Engine.MathEx;

namespace Engine.Renderer
{
	internal static class EmbeddedImageLoader
	{
		const string placeholderName = "_EmbeddedImagePlaceholder.png";
		const int placeholderSize = 128;
		static Texture placeholder;

		/// <summary>
		/// The name under which TextureManager finds the image.
		/// </summary>
		public static string GetFileName()
		{
			//made again for a renderer started anew
			if( placeholder == null || placeholder.IsDisposed() )
				placeholder = CreatePlaceholder();
			return placeholderName;
		}

		static unsafe Texture CreatePlaceholder()
		{
			Texture texture = TextureManager.Instance.Create( placeholderName, Texture.Type.Type2D,
				new Vec2i( placeholderSize, placeholderSize ), 1, 0, PixelFormat.A8R8G8B8, Texture.Usage.Static );
			if( texture == null )
				return null;

			HardwarePixelBuffer buffer = texture.GetBuffer();
			byte* pixels = (byte*)buffer.Lock( HardwareBuffer.LockOptions.Discard );
			int size = buffer.GetSizeInBytes();
			for( int n = 0; n < size; n++ )
				pixels[ n ] = 255;
			buffer.Unlock();
			return texture;
		}
	}
}
