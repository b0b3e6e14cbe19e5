/*
 * Loads textures from PNG and DDS files written into the data folder, makes textures in code, and
 * checks their sizes, formats, mipmaps and pixels, along with the manager's bookkeeping. WritePng
 * writes a small image at a path under the data folder. ReadPixel locks a texture's buffer and
 * unpacks one pixel. DecodeFirstPixelOfDxt5Block decodes a pixel straight from DDS file bytes, so
 * a written file can be checked without the renderer. Each test gets a fresh data folder with a
 * Textures folder, and the constructor starts the renderer.
 */
using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Renderer.DDSFormat;
using Xunit;

namespace Renderer.Tests
{
	//textures of the data folder (made by each test in a temp folder) and made in code
	[Collection( "Renderer" )]
	public class TextureTests : IDisposable
	{
		DataFolder dataFolder = new DataFolder( nameof( TextureTests ), "Textures" );

		public TextureTests()
		{
			Assert.True( dataFolder.StartRenderer() );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		//a 4x2 image: opaque red at (1,0), a transparent pixel so the file keeps its alpha
		void WritePng( string fileName, Color color )
		{
			using( Bitmap bitmap = new Bitmap( 4, 2, System.Drawing.Imaging.PixelFormat.Format32bppArgb ) )
			{
				for( int y = 0; y < 2; y++ )
					for( int x = 0; x < 4; x++ )
						bitmap.SetPixel( x, y, Color.FromArgb( 255, 10, 20, 30 ) );
				bitmap.SetPixel( 1, 0, color );
				bitmap.SetPixel( 3, 1, Color.FromArgb( 0, 0, 0, 0 ) );
				bitmap.Save( Path.Combine( dataFolder.path, fileName ), System.Drawing.Imaging.ImageFormat.Png );
			}
		}

		static ColorValue ReadPixel( Texture texture, int x, int y )
		{
			HardwarePixelBuffer buffer = texture.GetBuffer();
			IntPtr data = buffer.Lock( HardwareBuffer.LockOptions.ReadOnly );
			try
			{
				int bytes = PixelFormatUtils.GetNumElemBytes( texture.Format );
				ColorValue color;
				// The offset is (y × width + x) × bytes per pixel, which assumes rows with no
				// padding. For (1,0) of a 4-pixel-wide, 4-byte format that is byte 4.
				PixelFormatUtils.UnpackColor( texture.Format, data + ( y * texture.Size.X + x ) * bytes, out color );
				return color;
			}
			finally
			{
				buffer.Unlock();
			}
		}

		//pixel 0 of a DXT5 block: interpolated alpha, then a four-colour block of 5:6:5 endpoints
		static Color DecodeFirstPixelOfDxt5Block( byte[] file, int offset )
		{
			// The low three bits of the byte after the two alpha endpoints are pixel 0's alpha
			// index. Indices 0 and 1 pick an endpoint and the others interpolate. With a0 200, a1
			// 100 and index 2, the result is (6×200 + 1×100) / 7 = 185. When a0 ≤ a1 there are six
			// steps, and indices 6 and 7 give 0 and 255.
			int a0 = file[ offset ], a1 = file[ offset + 1 ], alphaIndex = file[ offset + 2 ] & 7;
			int alpha = alphaIndex == 0 ? a0 : alphaIndex == 1 ? a1 : a0 > a1 ?
				( ( 8 - alphaIndex ) * a0 + ( alphaIndex - 1 ) * a1 ) / 7 :
				alphaIndex == 6 ? 0 : alphaIndex == 7 ? 255 : ( ( 6 - alphaIndex ) * a0 + ( alphaIndex - 1 ) * a1 ) / 5;
			int[] ends = new int[ 6 ];
			for( int e = 0; e < 2; e++ )
			{
				// The two 16-bit colour endpoints follow the 8 alpha bytes. Each 5- or 6-bit field
				// is scaled to 0–255, so 31 or 63 becomes 255.
				int c = BitConverter.ToUInt16( file, offset + 8 + e * 2 );
				ends[ e * 3 + 0 ] = ( ( c >> 11 ) & 31 ) * 255 / 31;
				ends[ e * 3 + 1 ] = ( ( c >> 5 ) & 63 ) * 255 / 63;
				ends[ e * 3 + 2 ] = ( c & 31 ) * 255 / 31;
			}
			// The lowest two bits of the first index byte are pixel 0's colour index. Its weight
			// is how many thirds of endpoint 0 the pixel takes: 3, 0, 2 or 1.
			int index = file[ offset + 12 ] & 3;
			int[] weights = { 3, 0, 2, 1 };
			Func<int, int> channel = c => ( weights[ index ] * ends[ c ] + ( 3 - weights[ index ] ) * ends[ 3 + c ] ) / 3;
			return Color.FromArgb( alpha, channel( 0 ), channel( 1 ), channel( 2 ) );
		}

		[Fact]
		public void LoadsAnImageCreatesATextureWritesItsPixelsAndWritesADdsFile()
		{
			//a PNG of the data folder
			WritePng( "Textures/Test.png", Color.FromArgb( 255, 255, 0, 0 ) );
			// Loaded without an extension, the texture takes the name of the file found, Test.png.
			Texture loaded = TextureManager.Instance.Load( "Textures/Test" );
			Assert.Equal( "Textures/Test.png", loaded.Name );
			Assert.Equal( new Vec2i( 4, 2 ), loaded.Size );
			Assert.Equal( PixelFormat.A8R8G8B8, loaded.Format );
			// MipmapCount counts the levels below the top: 4x2 is followed by 2x1 and 1x1, giving
			// 2.
			Assert.Equal( 2, loaded.MipmapCount );
			Assert.Equal( new ColorValue( 1, 0, 0, 1 ), ReadPixel( loaded, 1, 0 ) );
			Assert.Same( loaded, TextureManager.Instance.GetByName( "Textures/Test.png" ) );

			//a texture made in code: pixels written through its buffer, read back and blitted
			Texture made = TextureManager.Instance.Create( "Made", Texture.Type.Type2D, new Vec2i( 2, 2 ), 1, 0,
				PixelFormat.A8R8G8B8, Texture.Usage.DynamicWriteOnly );
			HardwarePixelBuffer buffer = made.GetBuffer();
			buffer.Lock( HardwareBuffer.LockOptions.Discard );
			PixelBox box = buffer.GetCurrentLock();
			// The pitch is in pixels: 2 for a width of 2, so the 16 bytes of four 4-byte pixels go
			// in as one run.
			Assert.Equal( 2, box.RowPitch );
			byte[] pixels = { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12, 13, 14, 15, 16 };
			box.WriteData( 0, pixels );
			buffer.Unlock();
			byte[] read = new byte[ 16 ];
			Marshal.Copy( buffer.Lock( HardwareBuffer.LockOptions.ReadOnly ), read, 0, 16 );
			buffer.Unlock();
			Assert.Equal( pixels, read );

			Texture copy = TextureManager.Instance.Create( "Copy", Texture.Type.Type2D, new Vec2i( 2, 2 ), 1, 0,
				PixelFormat.X8R8G8B8 );
			HardwarePixelBuffer copyBuffer = copy.GetBuffer();
			IntPtr copyData = copyBuffer.Lock( HardwareBuffer.LockOptions.Normal );
			buffer.BlitToMemory( copyBuffer.GetCurrentLock() );
			Marshal.Copy( copyData, read, 0, 16 );
			copyBuffer.Unlock();
			// Blitting into the X8R8G8B8 lock sets the fourth byte of each pixel to 255 and keeps
			// the other three.
			Assert.Equal( new byte[] { 1, 2, 3, 255, 5, 6, 7, 255, 9, 10, 11, 255, 13, 14, 15, 255 }, read );

			//a render target texture renders with the frame
			Texture target = TextureManager.Instance.Create( "Target", Texture.Type.Type2D, new Vec2i( 64, 32 ), 1, 0,
				PixelFormat.A8R8G8B8, Texture.Usage.RenderTarget );
			RenderTexture renderTexture = target.GetBuffer().GetRenderTarget();
			renderTexture.AddViewport( SceneManager.Instance.CreateCamera( "TextureCamera" ) );
			Assert.True( RendererWorld.Instance.RenderFrame() );
			// Made is not a render-target texture, so its buffer has no render target.
			Assert.Null( made.GetBuffer().GetRenderTarget() );

			//a DXT5 DDS file with mipmaps from RGBA bytes, written and read back as a texture
			byte[] rgba = new byte[ 8 * 8 * 4 ];
			for( int n = 0; n < 64; n++ )
				Array.Copy( new byte[] { 255, 0, 255, 200 }, 0, rgba, n * 4, 4 );
			DDSImageManager.Init();
			try
			{
				DDSImage image = DDSImageManager.Instance.Generate( rgba, new Vec2i( 8, 8 ), DDSImage.FormatTypes.DXT5, true );
				Assert.Equal( DDSImage.FormatTypes.DXT5, image.Format );
				// 8x8 with mipmaps gives four surfaces: 8x8, 4x4, 2x2 and 1x1.
				Assert.Equal( 4, image.Surfaces.Length );
				using( FileStream stream = File.Create( Path.Combine( dataFolder.path, "Textures", "Generated.dds" ) ) )
					DDSImageManager.WriteFile( stream, image );
			}
			finally
			{
				DDSImageManager.Shutdown();
			}
			byte[] file = File.ReadAllBytes( Path.Combine( dataFolder.path, "Textures", "Generated.dds" ) );
			// Reads the 32-bit little-endian value at a byte offset in the file.
			Func<int, uint> field = offset => BitConverter.ToUInt32( file, offset );
			Assert.Equal( 0x20534444u, field( 0 ) );
			Assert.Equal( 124u, field( 4 ) );
			Assert.Equal( 0x1007u | 0x80000u | 0x20000u, field( 8 ) );
			Assert.Equal( 8u, field( 12 ) );
			Assert.Equal( 8u, field( 16 ) );
			// The top level's size: 4 blocks of 16 bytes.
			Assert.Equal( 4u * 16, field( 20 ) );
			Assert.Equal( 4u, field( 28 ) );
			Assert.Equal( 4u, field( 80 ) );
			Assert.Equal( "DXT5", System.Text.Encoding.ASCII.GetString( file, 84, 4 ) );
			Assert.Equal( 0x1000u | 0x400000u | 0x8u, field( 108 ) );
			//blocks of 16 bytes: 2x2 for 8x8, then one for each of 4x4, 2x2 and 1x1
			Assert.Equal( 128 + ( 4 + 1 + 1 + 1 ) * 16, file.Length );
			// Every source pixel was (255,0,255) with alpha 200. Decoding pixel 0 of the first
			// block, which starts after the first 128 bytes, must give that back.
			Assert.Equal( Color.FromArgb( 200, 255, 0, 255 ), DecodeFirstPixelOfDxt5Block( file, 128 ) );

			Texture dds = TextureManager.Instance.Load( "Textures/Generated.dds" );
			Assert.Equal( new Vec2i( 8, 8 ), dds.Size );
			// The four surfaces are the top level plus 3 mipmaps. GetSizeInBytes counts only the
			// top level, 64 bytes.
			Assert.Equal( 3, dds.MipmapCount );
			Assert.True( PixelFormatUtils.IsCompressed( dds.Format ) );
			Assert.Equal( 4 * 16, dds.GetSizeInBytes() );

			uint totalCount, totalSize, loadedCount, loadedSize, compressedCount, compressedSize, uncompressedCount,
				uncompressedSize, manualCount, manualSize, renderTargetCount, renderTargetSize;
			TextureManager.Instance.GetStatistics( out totalCount, out totalSize, out loadedCount, out loadedSize,
				out compressedCount, out compressedSize, out uncompressedCount, out uncompressedSize, out manualCount,
				out manualSize, out renderTargetCount, out renderTargetSize );
			// Five textures are alive: Test.png, Made, Copy, Target and Generated.dds, and all
			// five count as loaded. Generated.dds is the compressed one, at 64 bytes. Made and
			// Copy are the manual ones, at 16 bytes each. Target is the render target, at 64 × 32
			// × 4 bytes.
			Assert.Equal( new uint[] { 5, 5, 1, 64, 2, 2 * 2 * 4 * 2, 1, 64 * 32 * 4 },
				new uint[] { totalCount, loadedCount, compressedCount, compressedSize, manualCount, manualSize, renderTargetCount, renderTargetSize } );

			//a property grid's string names a texture
			TextureConverter converter = new TextureConverter();
			// The name of a loaded texture gives back that same texture, and an unknown name gives
			// null.
			Assert.Same( loaded, converter.ConvertFrom( "Textures/Test.png" ) );
			Assert.Null( converter.ConvertFrom( "Textures/Missing.png" ) );
		}

		[Fact]
		public void UnloadRemovesATextureFromGetByName()
		{
			WritePng( "Textures/Test.png", Color.Red );
			Texture texture = TextureManager.Instance.Load( "Textures/Test.png" );
			// Unloading disposes the texture and removes it from the manager, which then holds
			// none.
			TextureManager.Instance.Unload( "Textures/Test.png" );
			Assert.True( texture.IsDisposed() );
			Assert.Null( TextureManager.Instance.GetByName( "Textures/Test.png" ) );
			Assert.Empty( TextureManager.Instance.GetAllTextures() );
			//loaded again, it is a new texture
			Texture again = TextureManager.Instance.Load( "Textures/Test.png" );
			Assert.NotSame( texture, again );

			//unloading the reloadable textures keeps those made in code
			Texture made = TextureManager.Instance.Create( "Made", Texture.Type.Type2D, new Vec2i( 2, 2 ), 1, 0, PixelFormat.A8R8G8B8 );
			// The texture loaded from a file is disposed, and the one made in code stays as the
			// only texture.
			TextureManager.Instance.UnloadAll( true, false );
			Assert.True( again.IsDisposed() );
			Assert.Same( made, Assert.Single( TextureManager.Instance.GetAllTextures() ) );
		}

		[Fact]
		public void AFormatTheCardLacksIsStoredInAnEquivalentOne()
		{
			//24-bit pixels are kept as 32-bit ones
			Assert.False( TextureManager.Instance.IsFormatSupported( Texture.Type.Type2D, PixelFormat.R8G8B8, Texture.Usage.Default ) );
			Assert.True( TextureManager.Instance.IsEquivalentFormatSupported( Texture.Type.Type2D, PixelFormat.R8G8B8, Texture.Usage.Default ) );
			Assert.True( TextureManager.Instance.IsFormatSupported( Texture.Type.Type2D, PixelFormat.Float32R, Texture.Usage.Default ) );
			Texture texture = TextureManager.Instance.Create( "Rgb", Texture.Type.Type2D, new Vec2i( 4, 4 ), 1, -1, PixelFormat.R8G8B8 );
			// The texture is stored as X8R8G8B8, so the 4×4 pixels take 4 bytes each: 64 in all.
			Assert.Equal( PixelFormat.X8R8G8B8, texture.Format );
			// A mipmap count of -1 asks for the default, and 4x4 down to 2x2 and 1x1 gives 2.
			Assert.Equal( 4 * 4 * 4, texture.GetSizeInBytes() );
			//the default number of mipmaps: down to 1x1
			Assert.Equal( 2, texture.MipmapCount );
		}

		[Fact]
		public void PixelFormatSizesAndKinds()
		{
			Assert.Equal( 3, PixelFormatUtils.GetNumElemBytes( PixelFormat.R8G8B8 ) );
			Assert.Equal( 4, PixelFormatUtils.GetNumElemBytes( PixelFormat.X8R8G8B8 ) );
			Assert.True( PixelFormatUtils.HasAlpha( PixelFormat.A8R8G8B8 ) );
			Assert.False( PixelFormatUtils.HasAlpha( PixelFormat.X8R8G8B8 ) );
			Assert.True( PixelFormatUtils.IsFloatingPoint( PixelFormat.Float32R ) );
			Assert.True( PixelFormatUtils.IsDepth( PixelFormat.Depth24 ) );
			Assert.False( PixelFormatUtils.IsCompressed( PixelFormat.A8R8G8B8 ) );
		}

		[Fact]
		public void ACubeMapLoadsSixFacesAndGammaBrightensTheImage()
		{
			foreach( string face in new[] { "rt", "lf", "up", "dn", "fr", "bk" } )
				WritePng( "Textures/Sky_" + face + ".png", Color.FromArgb( 255, 100, 200, 0 ) );
			// Sky.png with CubeMap loads the six files Sky_rt to Sky_bk as faces, with 0 mipmaps
			// and a gamma of 1.5.
			Texture sky = TextureManager.Instance.Load( "Textures/Sky.png", Texture.Type.CubeMap, 0, 1.5f );
			Assert.Equal( Texture.Type.CubeMap, sky.TextureType );
			Assert.NotNull( sky.GetBuffer( 5 ) );
			// Faces are indexed 0 to 5, so there is no buffer at 6.
			Assert.Null( sky.GetBuffer( 6 ) );
			Assert.Equal( 0, sky.MipmapCount );
			//150 and 300 are scaled back together so that the brightest is 255
			ColorValue color = ReadPixel( sky, 1, 0 );
			// Pixel (1,0) was (100,200,0). Gamma 1.5 makes it 150 and 300, and scaling by 255/300
			// gives 127.5 and 255, checked to 3 decimals as 127/255 and 1.
			Assert.Equal( 127f / 255, color.Red, 3 );
			Assert.Equal( 1f, color.Green, 3 );
		}
	}
}
