/*
 * Holds the settings of a TrueType font definition: the font name, character ranges and an extra
 * characters string, texture size and spacing, and glyph size, advance and offset values. OnLoad
 * reads them from a TextBlock once the base class succeeds and uses defaults for missing
 * attributes. OnSave writes them back so that a later OnLoad restores the same values. The public
 * properties feed the editor's property grid, and some of them clamp values on assignment.
 */
#region Using directives
using System;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using System.Drawing;
using Engine.Utils;
using Engine.FileSystem;
using Engine.EntitySystem;
using Engine.MathEx;
using Engine.UISystem;
#endregion

namespace Engine.Renderer
{
    /// <summary>
    /// Definition of the TrueType font.
    /// </summary>
	[EditorNetPropertiesExcludeProperty( "Type" )]
	public sealed class TrueTypeFontDefinition : FontDefinition
	{
		/// <summary>
		/// This is the one setting OnLoad doesn't reset to a default; it is always overwritten from
		/// the block.
		/// </summary>
		string trueTypeFontName = "";
		List<CharacterRange> charactersRanges = new List<CharacterRange>();
		string charactersString = "";
		int inGame3DGuiHeightInPixels = 24;
		TextureSizes textureSize = TextureSizes._512;
		int textureIndentBetweenCharacters = 8;
		Vec2 sizeMultiplier = new Vec2( 1, 1 );
		float advanceMultiplier = 1;
		float drawOffsetY = 0;

		public TrueTypeFontDefinition( string fileName )
			: base( Types.TrueType, fileName )
		{
		}

		internal override bool OnLoad( TextBlock block, out string error )
		{
			// If the base load fails, its error is passed out and no field of this class is
			// changed.
			if( !base.OnLoad( block, out error ) )
				return false;

			//default values
			charactersRanges = new List<CharacterRange>();
			// Resets every setting to its default, the same values as the field initializers, so a
			// missing attribute doesn't keep a value from an earlier load or edit.
			charactersString = "";
			inGame3DGuiHeightInPixels = 24;
			textureSize = TextureSizes._512;
			textureIndentBetweenCharacters = 8;
			sizeMultiplier = new Vec2( 1, 1 );
			advanceMultiplier = 1;
			drawOffsetY = 0;

			trueTypeFontName = block.GetAttribute( "trueTypeFontName" );

			{
				// Ranges are read from the "charactersRanges" child, or from "characters" when
				// that child is absent, and with neither the list stays empty.
				TextBlock cRangesBlock = block.FindChild( "charactersRanges" );
				if( cRangesBlock == null )
					cRangesBlock = block.FindChild( "characters" );//old name

				if( cRangesBlock != null )
				{
					foreach( TextBlock item in cRangesBlock.Children )
					{
						// Each child becomes one range in file order, whatever its block name is.
						CharacterRange range = new CharacterRange();
						range.OnLoad( item );
						charactersRanges.Add( range );
					}
				}
			}

			if( block.IsAttributeExist( "charactersString" ) )
				charactersString = block.GetAttribute( "charactersString" );

			// Loaded values go straight into the fields, so the clamping in the property setters
			// doesn't apply to them. A malformed number makes Parse throw out of OnLoad.
			if( block.IsAttributeExist( "inGame3DGuiHeightInPixels" ) )
				inGame3DGuiHeightInPixels = int.Parse( block.GetAttribute( "inGame3DGuiHeightInPixels" ) );

			if( block.IsAttributeExist( "textureSize" ) )
			{
				try
				{
					// Only 512, 1024 and 2048 are recognised. Any other number, such as 256, or an
					// unparsable value keeps the default _512, because parse errors are swallowed
					// here.
					int v = int.Parse( block.GetAttribute( "textureSize" ) );
					if( v == 512 )
						textureSize = TextureSizes._512;
					if( v == 1024 )
						textureSize = TextureSizes._1024;
					if( v == 2048 )
						textureSize = TextureSizes._2048;
				}
				catch { }
			}

			if( block.IsAttributeExist( "textureIndentBetweenCharacters" ) )
				textureIndentBetweenCharacters = int.Parse( block.GetAttribute( "textureIndentBetweenCharacters" ) );

			if( block.IsAttributeExist( "sizeMultiplier" ) )
				sizeMultiplier = Vec2.Parse( block.GetAttribute( "sizeMultiplier" ) );

			if( block.IsAttributeExist( "advanceMultiplier" ) )
				advanceMultiplier = float.Parse( block.GetAttribute( "advanceMultiplier" ) );

			if( block.IsAttributeExist( "drawOffsetY" ) )
				drawOffsetY = float.Parse( block.GetAttribute( "drawOffsetY" ) );

			return true;
		}

		internal override void OnSave( TextBlock block )
		{
			base.OnSave( block );

			block.SetAttribute( "trueTypeFontName", trueTypeFontName );

			{
				// The ranges child is always written under the name "charactersRanges", even when
				// the list is empty.
				TextBlock cRangesBlock = block.AddChild( "charactersRanges" );

				foreach( CharacterRange range in charactersRanges )
				{
					TextBlock item = cRangesBlock.AddChild( "item" );
					range.OnSave( item );
				}
			}

			// The optional values are written only when they differ from the defaults set in
			// OnLoad, so leaving them out reloads the same value.
			if( !string.IsNullOrEmpty( charactersString ) )
				block.SetAttribute( "charactersString", charactersString );

			block.SetAttribute( "inGame3DGuiHeightInPixels", inGame3DGuiHeightInPixels.ToString() );
			// The enum is saved as its size, so _1024 becomes "1024", the form OnLoad parses back.
			block.SetAttribute( "textureSize", GetRealTextureSize().ToString() );
			block.SetAttribute( "textureIndentBetweenCharacters", textureIndentBetweenCharacters.ToString() );
			if( sizeMultiplier != new Vec2( 1, 1 ) )
				block.SetAttribute( "sizeMultiplier", sizeMultiplier.ToString() );
			if( advanceMultiplier != 1 )
				block.SetAttribute( "advanceMultiplier", advanceMultiplier.ToString() );
			if( drawOffsetY != 0 )
				block.SetAttribute( "drawOffsetY", drawOffsetY.ToString() );
		}

		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[LocalizedDisplayName( "TrueTypeFontName", "FontDefinition" )]
		[Editor( typeof( EditorTrueTypeFontUITypeEditor ), typeof( UITypeEditor ) )]
		public string TrueTypeFontName
		{
			get { return trueTypeFontName; }
			set { trueTypeFontName = value; }
		}

		//

		/// <summary>
		/// Defines a range of characters.
		/// </summary>
		public sealed class CharacterRange
		{
			/// <summary>
			/// Both ends default to 0 and stay 0 when the block lacks them, and nothing here
			/// requires begin to be at most end.
			/// </summary>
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

			internal void OnLoad( TextBlock block )
			{
				if( block.IsAttributeExist( "begin" ) )
					begin = int.Parse( block.GetAttribute( "begin" ) );

				if( block.IsAttributeExist( "end" ) )
					end = int.Parse( block.GetAttribute( "end" ) );
			}

			internal void OnSave( TextBlock block )
			{
				// Both ends are always written, so a saved range reloads exactly.
				block.SetAttribute( "begin", begin.ToString() );
				block.SetAttribute( "end", end.ToString() );
			}

			public override string ToString()
			{
				// Produces text such as "<translated label>: 32 - 126", where the label comes from
				// ToolsLocalization.
				string t = ToolsLocalization.Translate( "FontDefinition", "Range" );

				string text = string.Format( "{0}: {1} - {2}", t, begin, end );
				return text;
			}
		}

		/// <summary>
		/// List of characters.
		/// </summary>
		[LocalizedDisplayName( "CharactersRanges", "FontDefinition" )]
		[LocalizedCategory( "Characters", "FontDefinition" )]
		[TypeConverter( typeof( CollectionTypeConverter ) )]
		[Editor( "Engine.Renderer.Editor.TrueTypeFontDefinitionCharactersRangesCollectionEditor, Renderer.Editor", typeof( UITypeEditor ) )]
		public List<CharacterRange> CharactersRanges
		{
			// Returns the live list, so editors and callers change the definition in place, and
			// there is no setter.
			get { return charactersRanges; }
		}

		/// <summary>
		/// Contains individual characters to include. These are used as ranges on top of the other characters (ranges).
		/// Required for Japanese and Chinese, or for fonts containing a large number of separate characters and few ranges.
		/// </summary>
		[LocalizedDisplayName( "CharactersString", "FontDefinition" )]
		[LocalizedCategory( "Characters", "FontDefinition" )]
		public string CharactersString
		{
			get { return charactersString; }
			set { charactersString = value; }
		}

		/// <summary>
		/// Logical 3D GUI height in pixels.
		/// </summary>
		[LocalizedDisplayName( "InGame3DGuiHeightInPixels", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 24 )]
		public int InGame3DGuiHeightInPixels
		{
			get { return inGame3DGuiHeightInPixels; }
			set { inGame3DGuiHeightInPixels = value; }
		}

		public enum TextureSizes
		{
			_512,
			_1024,
			_2048,
		}

		/// <summary>
		/// Font texture size.
		/// </summary>
		[LocalizedDisplayName( "TextureSize", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( TextureSizes._512 )]
		public TextureSizes TextureSize
		{
			get { return textureSize; }
			set { textureSize = value; }
		}

		internal int GetRealTextureSize()
		{
			// Maps each member to its size, and any value outside the three members, possible only
			// through a cast, gives 0.
			switch( textureSize )
			{
			case TextureSizes._512:
				return 512;
			case TextureSizes._1024:
				return 1024;
			case TextureSizes._2048:
				return 2048;
			}
			return 0;
		}

		/// <summary>
		/// Texture indent around each character in pixels.
		/// </summary>
		[LocalizedDisplayName( "TextureIndentBetweenCharacters", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 8 )]
		public int TextureIndentBetweenCharacters
		{
			get { return textureIndentBetweenCharacters; }
			set
			{
				// Negative values are clamped, so -4 is stored as 0.
				if( value < 0 )
					value = 0;

				textureIndentBetweenCharacters = value;
			}
		}

		/// <summary>
		/// Font glyph size multiplier along X and Y axes.
		/// </summary>
		[LocalizedDisplayName( "SizeMultiplier", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( typeof( Vec2 ), "1 1" )]
		[EditorLimitsRange( 0.5f, 2 )]
		[Editor( typeof( Vec2ValueEditor ), typeof( UITypeEditor ) )]
		public Vec2 SizeMultiplier
		{
			get { return sizeMultiplier; }
			set
			{
				sizeMultiplier = value;
				// Each component is clamped separately to at least 0.01, so (0, 1.5) is stored as
				// (0.01, 1.5). There is no upper limit here, only the editor range attribute.
				if( sizeMultiplier.X < 0.01f )
					sizeMultiplier.X = 0.01f;
				if( sizeMultiplier.Y < 0.01f )
					sizeMultiplier.Y = 0.01f;
			}
		}

		/// <summary>
		/// Font glyph advance distance multiplier along X axis.
		/// </summary>
		[LocalizedDisplayName( "AdvanceMultiplier", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 1.0f )]
		[EditorLimitsRange( 0.5f, 2 )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		public float AdvanceMultiplier
		{
			get { return advanceMultiplier; }
			set
			{
				// Values at or below 0.01 become 0.01, so both 0 and -1 store 0.01.
				if( value <= 0.01f )
					value = 0.01f;
				advanceMultiplier = value;
			}
		}

		/// <summary>
		/// Font glyph Y draw offset.
		/// </summary>
		[LocalizedDisplayName( "DrawOffsetY", "FontDefinition" )]
		[LocalizedCategory( "TrueType", "FontDefinition" )]
		[DefaultValue( 0.0f )]
		[EditorLimitsRange( -1.0f, 1.0f )]
		[Editor( typeof( SingleValueEditor ), typeof( UITypeEditor ) )]
		public float DrawOffsetY
		{
			get { return drawOffsetY; }
			// Stored as given, because the -1 to 1 range applies only in the editor.
			set { drawOffsetY = value; }
		}
	}
}
