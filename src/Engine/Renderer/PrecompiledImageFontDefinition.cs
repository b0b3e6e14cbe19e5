/*
 * Loads a font whose glyphs are pre-rendered into textures. A text block supplies a list of
 * texture file names and a table of per-character metrics indexed by character code. LoadFromBlock
 * makes two passes over the child blocks. The first collects textures and the highest character
 * index; the second fills the table and rejects characters that point at a missing texture. The
 * lookup methods treat any character beyond the table as unset and return zeros.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public sealed class PrecompiledImageFontDefinition : FontDefinition
	{
		Vec2 textureCharacterSizeScale = Vec2.Zero;
		bool textureMipMaps = false;
		string[] textureNames = null;

		/// <summary>
		/// Per-character entry. Slots that no character block names keep default values, with
		/// isInitialized false.
		/// </summary>
		struct CharacterInfo
		{
			internal bool isInitialized;
			internal float advance;
			internal ushort textureIndex;
			internal Vec2 drawOffset;
			internal Rect textureCoordinates;
		}
		CharacterInfo[] characters = null;

		public PrecompiledImageFontDefinition( string fileName )
			: base( Types.PrecompiledImage, fileName )
		{
		}

		/// <summary>
		/// Earlier state is cleared first so a reload does not mix old and new data.
		/// textureCharacterSizeScale has no default and is always parsed; textureMipMaps stays
		/// false when the attribute is absent.
		/// </summary>
		internal override bool LoadFromBlock( TextBlock block, out string error )
		{
			if( !base.LoadFromBlock( block, out error ) )
				return false;

			textureCharacterSizeScale = Vec2.Zero;
			textureMipMaps = false;
			textureNames = null;
			characters = null;

			textureCharacterSizeScale = Vec2.Parse( block.GetAttribute( "textureCharacterSizeScale" ) );
			if( block.IsAttributeExist( "textureMipMaps" ) )
				textureMipMaps = bool.Parse( block.GetAttribute( "textureMipMaps" ) );

			List<string> textures = new System.Collections.Generic.List<string>();
			int maxCharacterIndex = 0;

			//texture
			foreach( TextBlock textureBlock in block.Children )
			{
				if( textureBlock.Name == "texture" )
				{
					// Texture indices may skip values, and gaps are filled with empty names:
					// indices 0 and 2 give a, empty, c. A repeated index overwrites the earlier
					// name.
					ushort index = ushort.Parse( textureBlock.GetAttribute( "index", "0" ) );
					while( textures.Count <= index )
						textures.Add( "" );
					textures[ (int)index ] = textureBlock.GetAttribute( "fileName" );
				}

				if( textureBlock.Name == "character" )
				{
					int index = int.Parse( textureBlock.GetAttribute( "index", "0" ) );
					if( index > maxCharacterIndex )
						maxCharacterIndex = index;
				}
			}
			textureNames = textures.ToArray();

			//character
			characters = new CharacterInfo[ maxCharacterIndex + 1 ];
			foreach( TextBlock textureBlock in block.Children )
			{
				if( textureBlock.Name == "character" )
				{
					int index = int.Parse( textureBlock.GetAttribute( "index", "0" ) );

					CharacterInfo characterInfo = new CharacterInfo();
					characterInfo.isInitialized = true;
					characterInfo.advance = float.Parse( textureBlock.GetAttribute( "advance", "0" ) );
					characterInfo.textureIndex = ushort.Parse( textureBlock.GetAttribute( "textureIndex", "0" ) );
					characterInfo.drawOffset = Vec2.Parse( textureBlock.GetAttribute( "drawOffset", "0 0" ) );
					characterInfo.textureCoordinates = Rect.Parse( textureBlock.GetAttribute( "textureCoordinates", "0 0 0 0" ) );

					// A character whose textureIndex is past the list or lands on a gap fails the
					// whole load. With the list above, textureIndex 1 is rejected.
					if( characterInfo.textureIndex >= textureNames.Length ||
						string.IsNullOrEmpty( textureNames[ (int)characterInfo.textureIndex ] )
						)
					{
						error = string.Format( "Invalid texture index for character \"{0}\"", index );
						return false;
					}

					// A repeated character index overwrites the earlier entry.
					characters[ index ] = characterInfo;
				}
			}

			return true;
		}

		/// <summary>
		/// Writes the base font data, then reports through Log.Fatal that this type's own data
		/// cannot be saved.
		/// </summary>
		internal override void SaveToBlock( TextBlock block )
		{
			base.SaveToBlock( block );

			Log.Fatal( "PrecompiledImageFontDefinition: OnSave: not supported." );
		}

		[Browsable( false )]
		public Vec2 TextureCharacterSizeScale
		{
			get { return textureCharacterSizeScale; }
		}

		[Browsable( false )]
		public bool TextureMipMaps
		{
			get { return textureMipMaps; }
		}

		[Browsable( false )]
		public string[] TextureNames
		{
			get { return textureNames; }
		}

		/// <summary>
		/// When c is beyond the table, returns false with zeroed outputs. Inside the table it
		/// returns the stored values and the slot's isInitialized flag, so an unset slot gives
		/// zeros and false.
		/// </summary>
		public bool GetCharacterInfo( char c, out float advance, out int textureIndex,
			out Vec2 drawOffset, out Rect textureCoordinates )
		{
			if( c >= characters.Length )
			{
				advance = 0;
				textureIndex = 0;
				drawOffset = Vec2.Zero;
				textureCoordinates = Rect.Zero;
				return false;
			}

			CharacterInfo info = characters[ (int)c ];
			advance = info.advance;
			textureIndex = info.textureIndex;
			drawOffset = info.drawOffset;
			textureCoordinates = info.textureCoordinates;

			return info.isInitialized;
		}

		public bool IsCharacterInitialized( char c )
		{
			if( c >= characters.Length )
				return false;
			return characters[ (int)c ].isInitialized;
		}

		public float GetCharacterAdvance( char c )
		{
			if( c >= characters.Length )
				return 0;
			return characters[ (int)c ].advance;
		}

		public int GetCharacterTextureIndex( char c )
		{
			if( c >= characters.Length )
				return 0;
			return characters[ (int)c ].textureIndex;
		}
	}
}
