/*
 * Loads a bitmap font from a text block into page textures and a glyph table indexed directly by
 * character code, then answers per-character lookups. Load must run before any lookup, since it
 * builds the textures and glyphs arrays that every query method reads. Loading makes two passes
 * over the definition's children: the first collects page textures and the highest character
 * index, the second fills glyphs and checks each one's texture page.
 */
namespace Engine.Renderer
{
	using Engine;
	using Engine.Utils;
	using Engine.MathEx;
	using Engine.Renderer;
	internal sealed class TextureFont
	{
		internal int Padding;
		private string fileName;
		private Engine.MathEx.Vec2 characterSizeScale;
		private Engine.Renderer.Texture[] textures;
		private TextureFont.Glyph[] glyphs;
		internal TextureFont(string fileName)
		{
			this.fileName = fileName;
		}
		/// <summary>
		/// Returns false with error set when the fontDefinition block is missing or a character
		/// refers to a page that was not loaded.
		/// </summary>
		internal bool Load(Engine.Utils.TextBlock block, out string error)
		{
			error = null;
			Engine.Utils.TextBlock definitionBlock = block.FindChild("fontDefinition");
			if (definitionBlock == null)
			{
				error = "No \"fontDefinition\" block";
				return false;
			}
			bool mipMaps = false;
			characterSizeScale = Engine.MathEx.Vec2.Parse(definitionBlock.GetAttribute("textureCharacterSizeScale"));
			if (definitionBlock.IsAttributeExist("textureMipMaps"))
			{
				mipMaps = bool.Parse(definitionBlock.GetAttribute("textureMipMaps"));
			}
			System.Collections.Generic.List<Engine.Renderer.Texture> textureList = new System.Collections.Generic.List<Engine.Renderer.Texture>();
			int maxCharacterIndex = 0;
			foreach (Engine.Utils.TextBlock childBlock in definitionBlock.Children)
			{
				if (childBlock.Name == "texture")
				{
					ushort textureIndex = ushort.Parse(childBlock.GetAttribute("index", "0"));
					// Pages may be listed sparsely or out of order, so the list is padded with
					// nulls up to the index; pages 0 and 2 give [p0, null, p2]. A repeated index
					// replaces the earlier page.
					while (textureList.Count <= textureIndex)
					{
						textureList.Add(null);
					}
					string textureFileName = childBlock.GetAttribute("fileName");
					// The third argument is -1 when textureMipMaps is true and 0 otherwise.
					textureList[textureIndex] = Engine.Renderer.TextureManager.Instance.Load(textureFileName, Engine.Renderer.Texture.Type.Type2D, mipMaps ? -1 : 0);
				}
				if (childBlock.Name == "character")
				{
					int characterIndex = int.Parse(childBlock.GetAttribute("index", "0"));
					if (characterIndex > maxCharacterIndex)
					{
						maxCharacterIndex = characterIndex;
					}
				}
			}
			textures = textureList.ToArray();
			// Sized so the largest character index is a valid slot; codes in between that have no
			// character block stay default, with Exists false.
			glyphs = new TextureFont.Glyph[maxCharacterIndex + 1];
			foreach (Engine.Utils.TextBlock characterBlock in definitionBlock.Children)
			{
				if (characterBlock.Name == "character")
				{
					int characterIndex = int.Parse(characterBlock.GetAttribute("index", "0"));
					TextureFont.Glyph glyph = default(TextureFont.Glyph);
					glyph.Exists = true;
					glyph.Advance = float.Parse(characterBlock.GetAttribute("advance", "0"));
					glyph.TextureIndex = ushort.Parse(characterBlock.GetAttribute("textureIndex", "0"));
					glyph.DrawOffset = Engine.MathEx.Vec2.Parse(characterBlock.GetAttribute("drawOffset", "0 0"));
					glyph.TextureCoordinates = Engine.MathEx.Rect.Parse(characterBlock.GetAttribute("textureCoordinates", "0 0 0 0"));
					// A glyph pointing at a padded null page, such as page 1 in the example above,
					// or past the last page fails the whole load.
					if (glyph.TextureIndex >= textures.Length || textures[glyph.TextureIndex] == null)
					{
						error = string.Format("Invalid texture index for character \"{0}\"", characterIndex);
						bool result = false;
						return result;
					}
					// A repeated character index keeps the last definition.
					glyphs[characterIndex] = glyph;
				}
			}
			return true;
		}
		public string FileName()
		{
			return fileName;
		}
		public Engine.MathEx.Vec2 CharacterSizeScale()
		{
			return characterSizeScale;
		}
		public Engine.Renderer.Texture[] PageTextures()
		{
			return textures;
		}
		public bool TryGetGlyph(char character, out float advance, out int textureIndex, out Engine.MathEx.Vec2 drawOffset, out Engine.MathEx.Rect textureCoordinates)
		{
			// The character's UTF-16 code is used as the array index; codes above the largest
			// defined one yield zeroed outputs and false.
			if (character >= glyphs.Length)
			{
				advance = 0f;
				textureIndex = 0;
				drawOffset = Engine.MathEx.Vec2.Zero;
				textureCoordinates = Engine.MathEx.Rect.Zero;
				return false;
			}
			TextureFont.Glyph glyph = glyphs[(int)character];
			advance = glyph.Advance;
			textureIndex = (int)glyph.TextureIndex;
			drawOffset = glyph.DrawOffset;
			textureCoordinates = glyph.TextureCoordinates;
			return glyph.Exists;
		}
		public bool HasGlyph(char character)
		{
			return character < glyphs.Length && glyphs[(int)character].Exists;
		}
		public float GetAdvance(char character)
		{
			return (character >= glyphs.Length) ? 0f : glyphs[(int)character].Advance;
		}
		public int GetTextureIndex(char character)
		{
			return (character >= glyphs.Length) ? 0 : ((int)glyphs[(int)character].TextureIndex);
		}
		/// <summary>
		/// Exists separates a defined character from a default-filled gap in the table.
		/// </summary>
		public struct Glyph
		{
			internal bool Exists;
			internal float Advance;
			internal ushort TextureIndex;
			internal Engine.MathEx.Vec2 DrawOffset;
			internal Engine.MathEx.Rect TextureCoordinates;
		}
	}
}
