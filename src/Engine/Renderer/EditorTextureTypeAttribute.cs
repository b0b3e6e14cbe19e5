/*
 * Tags a property with the texture type EditorTextureUITypeEditor should use. The editor reads it
 * by reflection and falls back to 2D when it is absent.
 */
using System;
using System.Drawing.Design;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	[AttributeUsage( AttributeTargets.Property )]
	public class EditorTextureTypeAttribute : Attribute
	{
		Texture.Type type;

		/////////////////////////////////////

		public EditorTextureTypeAttribute( Texture.Type type )
		{
			this.type = type;
		}

		public Texture.Type Type
		{
			get { return type; }
		}
	}
}
