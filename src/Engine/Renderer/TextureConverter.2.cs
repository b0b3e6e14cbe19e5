/*
 * Turns a texture file name given as a string into a Texture by loading it through the texture
 * manager. It returns null for an empty name, a failed load or a thrown exception, and passes any
 * non-string value to the base converter.
 */
using System;
using System.Globalization;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	[EditorBrowsable( EditorBrowsableState.Never )]
	public class TextureConverter : TypeConverter
	{
		public TextureConverter()
		{
		}

		public override bool CanConvertFrom( ITypeDescriptorContext context, Type sourceType )
		{
			return sourceType == typeof( string );
		}

		static bool inConvert;

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			if( value.GetType() == typeof( string ) )
			{
				string fileName = (string)value;
				if( !string.IsNullOrEmpty( fileName ) )
				{
					Texture texture = null;
					try
					{
						texture = TextureManager.Instance.Load( fileName );
					}
					catch { return null; }

					if( texture == null )
					{
						// The static flag means that a conversion entered again while the warning
						// is being logged does not log a second warning.
						if( !inConvert )
						{
							inConvert = true;
							Log.Warning( "TextureManager: Loading failed \"{0}\".", fileName );
							inConvert = false;
						}
						return null;
					}
					else
						return texture;
				}
				else
					return null;
			}

			return base.ConvertFrom( context, culture, value );
		}

	}
}
