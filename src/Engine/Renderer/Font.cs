/*
 * A font of a given height: the glyph textures and metrics that GuiRenderer draws text with.
 * Metrics are kept in font heights and turned into screen units per GuiRenderer: heights are
 * parts of the screen height, widths are divided by the renderer's aspect ratio.
 * A precompiled image font takes its textures and metrics from its definition. A TrueType font is
 * rasterised here with System.Drawing into atlas textures of the definition's texture size, once
 * for each pixel height it is drawn at: the line height in the screen renderer's viewport, or the
 * definition's height in pixels for in-game 3D GUI.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Text;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;

namespace Engine
{
	public sealed class Font
	{
		FontDefinition definition;
		float height;
		bool disposed;

		struct Glyph
		{
			//in font heights
			public float advance;
			public Vec2 offset;
			public Vec2 size;
			public int textureIndex;
			public Rect textureCoordinates;
		}

		class GlyphSet
		{
			public Texture[] textures;
			public Dictionary<char, Glyph> glyphs = new Dictionary<char, Glyph>();
		}

		//precompiled: one set; TrueType: a set per pixel height
		GlyphSet precompiledSet;
		Dictionary<int, GlyphSet> trueTypeSets = new Dictionary<int, GlyphSet>();

		static int textureCounter;

		/////////////////////////////////////////

		internal Font( FontDefinition definition, float height )
		{
			this.definition = definition;
			this.height = height;
		}

		internal bool Load()
		{
			PrecompiledImageFontDefinition precompiled = definition as PrecompiledImageFontDefinition;
			if( precompiled == null )
				return true;

			GlyphSet set = new GlyphSet();
			string[] names = precompiled.TextureNames;
			set.textures = new Texture[ names.Length ];
			for( int n = 0; n < names.Length; n++ )
			{
				if( string.IsNullOrEmpty( names[ n ] ) )
					continue;
				set.textures[ n ] = TextureManager.Instance.Load( names[ n ], Texture.Type.Type2D, precompiled.TextureMipMaps ? -1 : 0 );
				if( set.textures[ n ] == null )
				{
					Log.Warning( "Font: Unable to load texture \"{0}\" of font \"{1}\".", names[ n ], definition.FileName );
					return false;
				}
			}

			Vec2 scale = precompiled.TextureCharacterSizeScale;
			for( int c = 0; c <= char.MaxValue; c++ )
			{
				float advance;
				int textureIndex;
				Vec2 drawOffset;
				Rect textureCoordinates;
				if( !precompiled.GetCharacterInfo( (char)c, out advance, out textureIndex, out drawOffset, out textureCoordinates ) )
					continue;

				Glyph glyph = new Glyph();
				glyph.advance = advance;
				glyph.textureIndex = textureIndex;
				glyph.offset = drawOffset;
				glyph.size = textureCoordinates.Size * scale;
				glyph.textureCoordinates = textureCoordinates;
				set.glyphs[ (char)c ] = glyph;
			}
			precompiledSet = set;
			return true;
		}

		public FontDefinition Definition
		{
			get { return definition; }
		}

		/// <summary>
		/// The height of a line, as a part of the screen height.
		/// </summary>
		public float Height
		{
			get { return height; }
		}

		/// <summary>
		/// Whether the font was disposed or its textures went with the renderer.
		/// </summary>
		public bool IsDisposed()
		{
			if( disposed )
				return true;
			foreach( Texture texture in GetAllTextures() )
			{
				if( texture.IsDisposed() )
				{
					disposed = true;
					break;
				}
			}
			return disposed;
		}

		IEnumerable<Texture> GetAllTextures()
		{
			if( precompiledSet != null )
			{
				foreach( Texture texture in precompiledSet.textures )
				{
					if( texture != null )
						yield return texture;
				}
			}
			foreach( GlyphSet set in trueTypeSets.Values )
			{
				foreach( Texture texture in set.textures )
				{
					if( texture != null )
						yield return texture;
				}
			}
		}

		/// <summary>
		/// Whether the texture is one of the font's textures.
		/// </summary>
		public bool IsUseTexture( Texture texture )
		{
			foreach( Texture t in GetAllTextures() )
			{
				if( t == texture )
					return true;
			}
			return false;
		}

		/// <summary>
		/// Whether the texture is one of the font's glyph atlases.
		/// </summary>
		public bool IsImageAtlasTexture( Texture texture )
		{
			return IsUseTexture( texture );
		}

		public bool IsCharacterInitialized( char c )
		{
			PrecompiledImageFontDefinition precompiled = definition as PrecompiledImageFontDefinition;
			if( precompiled != null )
				return precompiled.IsCharacterInitialized( c );
			return IsTrueTypeCharacter( (TrueTypeFontDefinition)definition, c );
		}

		static bool IsTrueTypeCharacter( TrueTypeFontDefinition trueType, char c )
		{
			foreach( TrueTypeFontDefinition.CharacterRange range in trueType.CharactersRanges )
			{
				if( c >= range.Begin && c <= range.End )
					return true;
			}
			return trueType.CharactersString != null && trueType.CharactersString.IndexOf( c ) != -1;
		}

		public Texture[] GetTextures( GuiRenderer renderer )
		{
			GlyphSet set = GetGlyphSet( renderer );
			return set != null ? set.textures : null;
		}

		public int GetTextureIndex( GuiRenderer renderer, char c )
		{
			Glyph glyph;
			if( !GetGlyph( renderer, c, out glyph ) )
				return -1;
			return glyph.textureIndex;
		}

		/// <summary>
		/// The metrics of a character in screen units: its advance, texture, drawing offset and
		/// size, and its rectangle in the texture. A character the font lacks has no size, no
		/// advance and texture index -1.
		/// </summary>
		public void GetCharacterInfo( GuiRenderer renderer, char c, out float width, out int textureIndex, out Vec2 offset,
			out Vec2 size, out Rect textureCoordinates )
		{
			Glyph glyph;
			if( !GetGlyph( renderer, c, out glyph ) )
			{
				width = 0;
				textureIndex = -1;
				offset = Vec2.Zero;
				size = Vec2.Zero;
				textureCoordinates = Rect.Zero;
				return;
			}

			Vec2 scale = new Vec2( height * renderer.InverseAspectRatio, height );
			width = glyph.advance * scale.X;
			textureIndex = glyph.textureIndex;
			offset = glyph.offset * scale;
			size = glyph.size * scale;
			textureCoordinates = glyph.textureCoordinates;
		}

		/// <summary>
		/// The advance of a character in screen units.
		/// </summary>
		public float GetCharacterWidth( GuiRenderer renderer, char c )
		{
			Glyph glyph;
			if( !GetGlyph( renderer, c, out glyph ) )
				return 0;
			return glyph.advance * height * renderer.InverseAspectRatio;
		}

		/// <summary>
		/// The length of the text in screen units; for text of several lines, of the longest line.
		/// </summary>
		public float GetTextLength( GuiRenderer renderer, string text )
		{
			float longest = 0;
			float length = 0;
			foreach( char c in text )
			{
				if( c == '\n' )
				{
					longest = Math.Max( longest, length );
					length = 0;
					continue;
				}
				length += GetCharacterWidth( renderer, c );
			}
			return Math.Max( longest, length );
		}

		bool GetGlyph( GuiRenderer renderer, char c, out Glyph glyph )
		{
			GlyphSet set = GetGlyphSet( renderer );
			if( set == null )
			{
				glyph = new Glyph();
				return false;
			}
			return set.glyphs.TryGetValue( c, out glyph );
		}

		GlyphSet GetGlyphSet( GuiRenderer renderer )
		{
			if( precompiledSet != null )
				return precompiledSet;

			TrueTypeFontDefinition trueType = definition as TrueTypeFontDefinition;
			if( trueType == null )
				return null;

			int pixelHeight = trueType.InGame3DGuiHeightInPixels;
			if( renderer.IsScreen && renderer.ViewportForScreenGuiRenderer != null )
				pixelHeight = (int)Math.Round( height * renderer.ViewportForScreenGuiRenderer.DimensionsInPixels.Size.Y );
			pixelHeight = Math.Max( pixelHeight, 1 );

			GlyphSet set;
			if( !trueTypeSets.TryGetValue( pixelHeight, out set ) )
			{
				set = RasterizeTrueType( trueType, pixelHeight );
				trueTypeSets.Add( pixelHeight, set );
			}
			return set;
		}

		/////////////////////////////////////////
		//TrueType

		static FontFamily GetFontFamily( string trueTypeFontName, PrivateFontCollection collection )
		{
			//a font file of the data folder, else an installed family
			if( !string.IsNullOrEmpty( trueTypeFontName ) && FileSystem.VirtualFile.Exists( trueTypeFontName ) )
			{
				collection.AddFontFile( FileSystem.VirtualFileSystem.GetRealPathByVirtual( trueTypeFontName ) );
				if( collection.Families.Length != 0 )
					return collection.Families[ 0 ];
			}
			try
			{
				return new FontFamily( trueTypeFontName );
			}
			catch( ArgumentException )
			{
				return FontFamily.GenericSansSerif;
			}
		}

		static List<char> GetTrueTypeCharacters( TrueTypeFontDefinition trueType )
		{
			SortedSet<char> set = new SortedSet<char>();
			foreach( TrueTypeFontDefinition.CharacterRange range in trueType.CharactersRanges )
			{
				for( int c = Math.Max( range.Begin, 0 ); c <= Math.Min( range.End, (int)char.MaxValue ); c++ )
					set.Add( (char)c );
			}
			if( trueType.CharactersString != null )
			{
				foreach( char c in trueType.CharactersString )
					set.Add( c );
			}
			return new List<char>( set );
		}

		GlyphSet RasterizeTrueType( TrueTypeFontDefinition trueType, int pixelHeight )
		{
			GlyphSet set = new GlyphSet();
			int textureSize = trueType.GetTextureSizeInPixels();
			int indent = trueType.TextureIndentBetweenCharacters;
			List<char> characters = GetTrueTypeCharacters( trueType );
			List<Bitmap> pages = new List<Bitmap>();

			using( PrivateFontCollection collection = new PrivateFontCollection() )
			{
				FontFamily family = GetFontFamily( trueType.TrueTypeFontName, collection );
				FontStyle style = FontStyle.Regular;
				//em size giving a line spacing of the pixel height
				float emSize = pixelHeight * (float)family.GetEmHeight( style ) / family.GetLineSpacing( style );
				emSize *= trueType.SizeMultiplier.Y;

				using( System.Drawing.Font gdiFont = new System.Drawing.Font( family, emSize, style, GraphicsUnit.Pixel ) )
				using( StringFormat format = (StringFormat)StringFormat.GenericTypographic.Clone() )
				{
					format.FormatFlags |= StringFormatFlags.MeasureTrailingSpaces;

					Graphics graphics = null;
					int x = 0, y = 0;
					int cellHeight = Math.Min( pixelHeight, textureSize );

					foreach( char c in characters )
					{
						if( graphics == null )
							graphics = NewPage( pages, textureSize );

						string text = c.ToString();
						float advance = graphics.MeasureString( text, gdiFont, PointF.Empty, format ).Width;
						int cellWidth = Math.Min( Math.Max( (int)Math.Ceiling( advance ), 1 ), textureSize );

						if( x + cellWidth > textureSize )
						{
							x = 0;
							y += cellHeight + indent;
						}
						if( y + cellHeight > textureSize )
						{
							graphics.Dispose();
							graphics = NewPage( pages, textureSize );
							x = 0;
							y = 0;
						}

						graphics.DrawString( text, gdiFont, Brushes.White, x, y, format );

						Glyph glyph = new Glyph();
						glyph.advance = advance * trueType.AdvanceMultiplier / pixelHeight;
						glyph.offset = new Vec2( 0, trueType.DrawOffsetY );
						glyph.size = new Vec2( cellWidth, cellHeight ) / pixelHeight * new Vec2( trueType.SizeMultiplier.X, 1 );
						glyph.textureIndex = pages.Count - 1;
						glyph.textureCoordinates = new Rect( (float)x / textureSize, (float)y / textureSize,
							(float)( x + cellWidth ) / textureSize, (float)( y + cellHeight ) / textureSize );
						set.glyphs[ c ] = glyph;

						x += cellWidth + indent;
					}
					if( graphics != null )
						graphics.Dispose();
				}
			}

			set.textures = new Texture[ pages.Count ];
			for( int n = 0; n < pages.Count; n++ )
			{
				set.textures[ n ] = CreateTexture( pages[ n ] );
				pages[ n ].Dispose();
			}
			return set;
		}

		static Graphics NewPage( List<Bitmap> pages, int textureSize )
		{
			Bitmap page = new Bitmap( textureSize, textureSize, System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			pages.Add( page );
			Graphics graphics = Graphics.FromImage( page );
			graphics.Clear( Color.Transparent );
			graphics.TextRenderingHint = TextRenderingHint.AntiAlias;
			return graphics;
		}

		static unsafe Texture CreateTexture( Bitmap page )
		{
			textureCounter++;
			string name = string.Format( "_Font_{0}.png", textureCounter );
			Texture texture = TextureManager.Instance.Create( name, Texture.Type.Type2D, new Vec2i( page.Width, page.Height ), 1, 0,
				Engine.Renderer.PixelFormat.A8R8G8B8, Texture.Usage.Static );
			if( texture == null )
				return null;

			//32-bit ARGB bitmaps hold blue, green, red, alpha bytes: the A8R8G8B8 layout
			HardwarePixelBuffer buffer = texture.GetBuffer();
			byte* dest = (byte*)buffer.Lock( HardwareBuffer.LockOptions.Discard );
			int destSize = buffer.GetSizeInBytes();
			System.Drawing.Imaging.BitmapData data = page.LockBits( new Rectangle( 0, 0, page.Width, page.Height ), System.Drawing.Imaging.ImageLockMode.ReadOnly,
				System.Drawing.Imaging.PixelFormat.Format32bppArgb );
			int rowBytes = page.Width * 4;
			for( int row = 0; row < page.Height; row++ )
			{
				if( ( row + 1 ) * rowBytes > destSize )
					break;
				byte* source = (byte*)data.Scan0 + row * data.Stride;
				Buffer.MemoryCopy( source, dest + row * rowBytes, rowBytes, rowBytes );
			}
			page.UnlockBits( data );
			buffer.Unlock();
			return texture;
		}
	}
}
