/*
 * Loads fonts by name. The definition of font "Name" is the text block file
 * Fonts/Name.fontDefinition, or Fonts/Language/Name.fontDefinition for a language; its "type"
 * attribute picks the definition class. Fonts are kept by name, language and height, and a kept
 * font whose textures went with the renderer is loaded again.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Engine.Renderer;
using Engine.Utils;

namespace Engine
{
	public sealed class FontManager
	{
		static FontManager instance;

		Dictionary<string, Font> fonts = new Dictionary<string, Font>();
		List<Font> fontList = new List<Font>();
		ReadOnlyCollection<Font> fontListReadOnly;

		FontManager()
		{
			fontListReadOnly = new ReadOnlyCollection<Font>( fontList );
		}

		public static FontManager Instance
		{
			get
			{
				if( instance == null )
					instance = new FontManager();
				return instance;
			}
		}

		/// <summary>
		/// The loaded fonts.
		/// </summary>
		public IList<Font> Fonts
		{
			get { return fontListReadOnly; }
		}

		/// <summary>
		/// Loads a font.
		/// </summary>
		/// <param name="name">The name of the font definition.</param>
		/// <param name="height">The height of a line, as a part of the screen height.</param>
		/// <returns>The font, or null when its definition is missing or wrong.</returns>
		public Font LoadFont( string name, float height )
		{
			return LoadFont( name, null, height );
		}

		/// <summary>
		/// Loads a font of a language.
		/// </summary>
		public Font LoadFont( string name, string language, float height )
		{
			string fileName = string.IsNullOrEmpty( language ) ?
				string.Format( "Fonts/{0}.fontDefinition", name ) :
				string.Format( "Fonts/{0}/{1}.fontDefinition", language, name );
			string key = fileName.ToLower() + " " + height.ToString( System.Globalization.CultureInfo.InvariantCulture );

			Font font;
			if( fonts.TryGetValue( key, out font ) )
			{
				if( !font.IsDisposed() )
					return font;
				fonts.Remove( key );
				fontList.Remove( font );
			}

			FontDefinition definition = LoadDefinition( fileName );
			if( definition == null )
				return null;

			font = new Font( definition, height );
			if( !font.Load() )
				return null;

			fonts.Add( key, font );
			fontList.Add( font );
			return font;
		}

		static FontDefinition LoadDefinition( string fileName )
		{
			if( !FileSystem.VirtualFile.Exists( fileName ) )
				return null;

			string error;
			TextBlock block = TextBlockUtils.LoadFromVirtualFile( fileName, out error );
			if( block == null )
			{
				Log.Warning( "FontManager: Unable to load font definition \"{0}\" ({1}).", fileName, error );
				return null;
			}

			FontDefinition definition;
			string type = block.GetAttribute( "type", FontDefinition.Types.TrueType.ToString() );
			if( type == FontDefinition.Types.TrueType.ToString() )
				definition = new TrueTypeFontDefinition( fileName );
			else if( type == FontDefinition.Types.PrecompiledImage.ToString() )
				definition = new PrecompiledImageFontDefinition( fileName );
			else
			{
				Log.Warning( "FontManager: Unknown font definition type \"{0}\" in \"{1}\".", type, fileName );
				return null;
			}

			if( !definition.LoadFromBlock( block, out error ) )
			{
				Log.Warning( "FontManager: Unable to load font definition \"{0}\" ({1}).", fileName, error );
				return null;
			}
			return definition;
		}
	}
}
