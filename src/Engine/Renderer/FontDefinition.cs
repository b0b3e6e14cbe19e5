/*
 * The base of the font definitions: a definition file (a text block) names its type, which picks
 * the class, TrueTypeFontDefinition or PrecompiledImageFontDefinition, that reads the rest.
 */
using Engine.Utils;

namespace Engine
{
	/// <summary>
	/// The settings of a font, read from a font definition file.
	/// </summary>
	public abstract class FontDefinition
	{
		public enum Types
		{
			TrueType,
			PrecompiledImage,
		}

		Types type;
		string fileName;

		protected FontDefinition( Types type, string fileName )
		{
			this.type = type;
			this.fileName = fileName;
		}

		public Types Type
		{
			get { return type; }
		}

		/// <summary>
		/// The virtual path of the definition file.
		/// </summary>
		public string FileName
		{
			get { return fileName; }
		}

		internal virtual bool LoadFromBlock( TextBlock block, out string error )
		{
			error = null;
			return true;
		}

		internal virtual void SaveToBlock( TextBlock block )
		{
			block.SetAttribute( "type", type.ToString() );
		}
	}
}
