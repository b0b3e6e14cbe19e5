/*
 * Holds the TrueType-specific settings of a font definition and moves them to and from a
 * TextBlock. These cover the font name, the character ranges and extra character string, a 3D GUI
 * pixel height, the atlas texture size and glyph spacing, and the size, advance and vertical
 * offset adjustments. LoadFromBlock resets every setting to its default before reading, so
 * attributes missing from the block fall back to defaults instead of keeping earlier values.
 * SaveToBlock always writes the ranges and the integer settings, but leaves out the character
 * string, the multipliers and the offset when they hold their defaults.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	/// <summary>
	/// Definition of the truetype font.
	/// </summary>
	public sealed class TrueTypeFontDefinition : FontDefinition
	{
		/// <summary>
		/// These initial values are the same defaults that LoadFromBlock restores.
		/// </summary>
		String trueTypeFontName = "";
		List<CharacterRange> charactersRanges = new List<CharacterRange>();
		String charactersString = "";
		int inGame3DGuiHeightInPixels = 24;

		/// <summary>
		/// Stored as an enum; GetTextureSizeInPixels maps it to 512, 1024 or 2048 for saving.
		/// </summary>
		TextureSizes textureSize = TextureSizes.Size512;
		int textureIndentBetweenCharacters = 8;
		Vec2 sizeMultiplier = new Vec2( 1, 1 );
		float advanceMultiplier = 1;
		float drawOffsetY = 0;

		public enum TextureSizes
		{
			Size512,
			Size1024,
			Size2048,
		}



		public TrueTypeFontDefinition( string fileName )
			: base( Types.TrueType, fileName )
		{
		}

		internal override bool LoadFromBlock( TextBlock block, out string error )
		{
			// The base fields are read first. If the base fails, false is returned with its error
			// before any field here is reset.
			if( !base.LoadFromBlock( block, out error ) )
				return false;

			// A new list is created rather than the old one cleared, so a list already obtained
			// through CharactersRanges keeps its old contents.
			charactersRanges = new List<CharacterRange>();
			charactersString = "";
			inGame3DGuiHeightInPixels = 24;

			textureSize = TextureSizes.Size512;
			textureIndentBetweenCharacters = 8;
			sizeMultiplier = new Vec2( 1, 1 );
			advanceMultiplier = 1;
			drawOffsetY = 0;

			trueTypeFontName = block.GetAttribute( "trueTypeFontName" );

			// Ranges are read from "charactersRanges", or from "characters" if that child is
			// absent, and each child block becomes one CharacterRange. SaveToBlock always writes
			// the name "charactersRanges".
			var range = block.FindChild( "charactersRanges" );
			if( range == null )
				range = block.FindChild( "characters" );
			if( range != null )
			{
				CharacterRange r;
				foreach( TextBlock characterRange in range.Children )
				{
					r = new CharacterRange();
					r.ReadFromBlock( characterRange );
					charactersRanges.Add( r );
				}
			}

			if( block.IsAttributeExist( "charactersString" ) )
				charactersString = block.GetAttribute( "charactersString" );

			// A non-numeric value here makes int.Parse throw out of LoadFromBlock. The same holds
			// for the parsed attributes below, except textureSize.
			if( block.IsAttributeExist( "inGame3DGuiHeightInPixels" ) )
				inGame3DGuiHeightInPixels = int.Parse( block.GetAttribute( "inGame3DGuiHeightInPixels" ) );

			if( block.IsAttributeExist( "textureSize" ) )
			{
				try
				{
					// Only 512, 1024 and 2048 change the setting. Any other number keeps Size512,
					// and the empty catch swallows parse failures, so "768" and "big" both leave
					// Size512.
					int v = int.Parse( block.GetAttribute( "textureSize" ) );
					if( v == 512 ) textureSize = TextureSizes.Size512;
					if( v == 1024 ) textureSize = TextureSizes.Size1024;
					if( v == 2048 ) textureSize = TextureSizes.Size2048;
				}
				catch { }
			}
			if( block.IsAttributeExist( "textureIndentBetweenCharacters" ) )
				textureIndentBetweenCharacters = int.Parse( block.GetAttribute( "textureIndentBetweenCharacters" ) );
			if( block.IsAttributeExist( "sizeMultiplier" ) )
				sizeMultiplier = Vec2.Parse( block.GetAttribute( "sizeMultiplier" ) );
			// float.Parse here and ToString in SaveToBlock both use the current culture.
			if( block.IsAttributeExist( "advanceMultiplier" ) )
				advanceMultiplier = float.Parse( block.GetAttribute( "advanceMultiplier" ) );
			if( block.IsAttributeExist( "drawOffsetY" ) )
				drawOffsetY = float.Parse( block.GetAttribute( "drawOffsetY" ) );

			return true;
		}

		internal override void SaveToBlock( TextBlock block )
		{
			base.SaveToBlock( block );

			block.SetAttribute( "trueTypeFontName", trueTypeFontName );

			// The ranges child is always added, even when the list is empty.
			var ranges = block.AddChild( "charactersRanges" );
			TextBlock r;
			foreach( CharacterRange range in charactersRanges )
			{
				r = ranges.AddChild( "item" );
				range.WriteToBlock( r );
			}

			if( !string.IsNullOrEmpty( charactersString ) )
				block.SetAttribute( "charactersString", charactersString );

			block.SetAttribute( "inGame3DGuiHeightInPixels", inGame3DGuiHeightInPixels.ToString() );

			// Written as a pixel count, which is the form LoadFromBlock parses back.
			block.SetAttribute( "textureSize", GetTextureSizeInPixels().ToString() );
			block.SetAttribute( "textureIndentBetweenCharacters", textureIndentBetweenCharacters.ToString() );

			// Default-valued multipliers and offset are omitted. On load their absence restores
			// the same defaults, so a round trip keeps the values.
			if( sizeMultiplier != new Vec2( 1, 1 ) )
				block.SetAttribute( "sizeMultiplier", sizeMultiplier.ToString() );
			if( advanceMultiplier != 1 )
				block.SetAttribute( "advanceMultiplier", advanceMultiplier.ToString() );
			if( drawOffsetY != 0 )
				block.SetAttribute( "drawOffsetY", drawOffsetY.ToString() );
		}

		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[LocalizedDisplayName( "TrueTypeFontName", "FontDefinition" )]
		[Editor( typeof( EditorTrueTypeFontUITypeEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		public string TrueTypeFontName
		{
			get { return trueTypeFontName; }
			set { trueTypeFontName = value; }
		}

		[TypeConverter( typeof( CollectionTypeConverter ) )]
		[LocalizedDisplayName( "CharactersRanges", "FontDefinition" )]
		[LocalizedCategory( "Characters", "FontDefinition" )]
		[Editor( "Engine.Renderer.Editor.TrueTypeFontDefinitionCharactersRangesCollectionEditor, Renderer.Editor",
			 typeof( System.Drawing.Design.UITypeEditor ) )]
		public List<CharacterRange> CharactersRanges
		{
			get { return charactersRanges; }
		}

		[LocalizedDisplayName( "CharactersString", "FontDefinition" )]
		[LocalizedCategory( "Characters", "FontDefinition" )]
		public string CharactersString
		{
			get { return charactersString; }
			set { charactersString = value; }
		}

		[LocalizedDisplayName( "InGame3DGuiHeightInPixels", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 24 )]
		public int InGame3DGuiHeightInPixels
		{
			get { return inGame3DGuiHeightInPixels; }
			set { inGame3DGuiHeightInPixels = value; }
		}

		[LocalizedDisplayName( "TextureSize", "FontDefinition" )]
		[DefaultValue( TextureSizes.Size512 )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		public TrueTypeFontDefinition.TextureSizes TextureSize
		{
			get { return textureSize; }
			set { textureSize = value; }
		}

		internal int GetTextureSizeInPixels()
		{
			// The default branch returns 0 for a value outside the three members, such as an
			// arbitrary int cast to TextureSizes.
			switch( textureSize )
			{
			case TextureSizes.Size512: return 512;
			case TextureSizes.Size1024: return 1024;
			case TextureSizes.Size2048: return 2048;
			default: return 0;
			}
		}

		[LocalizedDisplayName( "TextureIndentBetweenCharacters", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 8 )]
		public int TextureIndentBetweenCharacters
		{
			get { return textureIndentBetweenCharacters; }
			set
			{
				// Negative spacing is clamped to 0, so -3 becomes 0. LoadFromBlock assigns the
				// field directly and bypasses this clamp.
				if( value < 0 )
					value = 0;
				textureIndentBetweenCharacters = value;
			}
		}

		[LocalizedDisplayName( "SizeMultiplier", "FontDefinition" )]
		[Editor( typeof( Vec2ValueEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		[EditorLimitsRange( 0.5f, 2.0f )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( typeof( Vec2 ), "1 1" )]
		public Vec2 SizeMultiplier
		{
			get { return sizeMultiplier; }
			set
			{
				sizeMultiplier = value;
				// Each axis is clamped separately to at least 0.01, so (0, 1.5) is stored as
				// (0.01, 1.5). The EditorLimitsRange attribute places no limit on this setter.
				if( sizeMultiplier.X < .01f )
					sizeMultiplier.X = .01f;
				if( sizeMultiplier.Y < .01f )
					sizeMultiplier.Y = .01f;
			}
		}

		[LocalizedDisplayName( "AdvanceMultiplier", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 1.0f )]
		[Editor( typeof( SingleValueEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		[EditorLimitsRange( .5f, 2.0f )]
		public float AdvanceMultiplier
		{
			get { return advanceMultiplier; }
			set
			{
				// Values at or below 0.01 become 0.01, so zero or negative values never reach the
				// field through this setter.
				if( value <= .01f )
					value = .01f;
				advanceMultiplier = value;
			}
		}

		[LocalizedDisplayName( "DrawOffsetY", "FontDefinition" )]
		[Editor( typeof( SingleValueEditor ), typeof( System.Drawing.Design.UITypeEditor ) )]
		[EditorLimitsRange( -1, 1 )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 0.0f )]
		public float DrawOffsetY
		{
			get { return drawOffsetY; }
			set { drawOffsetY = value; }
		}



		/// <summary>
		/// A begin and end number, read from and written to attributes of a child block. No
		/// ordering between the two is enforced.
		/// </summary>
		public sealed class CharacterRange
		{
			int begin;
			int end;

			public CharacterRange()
			{
			}

			[LocalizedDisplayName( "Begin", "FontDefinition" )]
			[DefaultValue( 0 )]
			[RefreshProperties( RefreshProperties.Repaint )]
			public int Begin
			{
				get { return begin; }
				set { begin = value; }
			}

			[LocalizedDisplayName( "End", "FontDefinition" )]
			[DefaultValue( 0 )]
			[RefreshProperties( RefreshProperties.Repaint )]
			public int End
			{
				get { return end; }
				set { end = value; }
			}

			internal void ReadFromBlock( TextBlock block )
			{
				// A missing attribute keeps the current value, which is 0 for a new range.
				if( block.IsAttributeExist( "begin" ) )
					begin = int.Parse( block.GetAttribute( "begin" ) );
				if( block.IsAttributeExist( "end" ) )
					end = int.Parse( block.GetAttribute( "end" ) );
			}

			internal void WriteToBlock( TextBlock block )
			{
				block.SetAttribute( "begin", begin.ToString() );
				block.SetAttribute( "end", end.ToString() );
			}

			public override string ToString()
			{
				// Produces a localized label followed by the bounds, in the form "label: 32 -
				// 126".
				var text = Utils.ToolsLocalization.Translate( "FontDefinition", "Range" );
				return string.Format( "{0}: {1} - {2}", text, begin, end );
			}
		}
	}
}
