/*
 * Property-grid editor for texture properties that returns either a path string or a loaded
 * Texture, depending on the property's type. It finds the edited property by reflection and reads
 * its EditorTextureTypeAttribute, which selects 2D or cube map handling. Cube maps are stored
 * without a face suffix but picked as a face file, so a suffix is added before the picker opens
 * and stripped afterwards.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public class EditorTextureUITypeEditor : UITypeEditor
	{
		public EditorTextureUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context,
			IServiceProvider provider, object value )
		{
			//custom property initParams
			Predicate<string> initParams = null;

			//find propertyInfo
			var type = Texture.Type.Type2D;
			System.Reflection.PropertyInfo propertyInfo = null;
			// Any reflection failure is swallowed and leaves propertyInfo null. In that case the
			// type stays 2D and a string is returned.
			try
			{
				var wrap = context.PropertyDescriptor as _IWrappedPropertyDescriptor;
				if( wrap != null )
					propertyInfo = wrap.GetWrappedProperty();
				else
					propertyInfo = context.Instance.GetType().GetProperty( context.PropertyDescriptor.Name );
			}
			catch( Exception ) { }

			//setup texture type and initParam for prepared categories
			if( propertyInfo != null )
			{
				var attributes =
					(EditorTextureTypeAttribute[])propertyInfo
					.GetCustomAttributes( typeof( EditorTextureTypeAttribute ), true );
				if( attributes.Length != 0 )
				{
					type = attributes[ 0 ].Type;
					switch( type )
					{
					case Texture.Type.CubeMap:
						// Passed to the picker as initParams; it accepts names that contain any
						// face suffix, ignoring case.
						initParams = delegate( string textureName )
						{
							string[] suffixes = new string[]
							{
								"_fr.", "_bk.", "_lf.", "_rt.", "_up.", "_dn."
							};
							foreach( string suffix in suffixes )
							{
								if( textureName.IndexOf( suffix, StringComparison.OrdinalIgnoreCase ) != -1 )
									return true;
							}
							return false;
						};
						break;
					case Texture.Type.Type3D:
						Log.Fatal( "EditorTextureTypeAttribute: 3D Textures choose not supported." );
						break;
					}
				}
			}

			//get texture full path
			string textureValue = "";
			if( value is string )
			{
				textureValue = (string)value;
			}
			var texture = value as Texture;
			if( texture != null )
				textureValue = texture.Name;

			//add suffix for cubemap
			if( type == Texture.Type.CubeMap )
			{
				bool noSuffix = false;
				string[] suffixes = new string[]
				{
					"_fr.", "_bk.", "_lf.", "_rt.", "_up.", "_dn."
				};
				foreach( string suffix in suffixes )
				{
					if( textureValue.IndexOf( suffix, StringComparison.OrdinalIgnoreCase ) != -1 )
						noSuffix = true;
				}
				// noSuffix is set when a face suffix is already present. Otherwise the front face
				// is assumed, so Sky\Clouds.dds becomes Sky\Clouds_fr.dds. Path errors leave the
				// value unchanged.
				if( !noSuffix )
				{
					try
					{
						textureValue = Path.GetDirectoryName( textureValue ) + "\\" +
							Path.GetFileNameWithoutExtension( textureValue ) + "_fr" +
							Path.GetExtension( textureValue );
					}
					catch
					{
					}
				}
			}

			//call editor
			if( ResourceUtils.DoUITypeEditorEditValueDelegate(
				"Texture", ref textureValue, initParams ) )
			{
				if( textureValue == null )
					textureValue = "";

				//remove suffix for cubemap
				if( type == Texture.Type.CubeMap )
				{
					string[] suffixes = new string[]
					{
						"_fr.", "_bk.", "_lf.", "_rt.", "_up.", "_dn."
					};
					foreach( string suffix in suffixes )
					{
						int index = textureValue.IndexOf( suffix, StringComparison.OrdinalIgnoreCase );
						if( index != -1 )
							textureValue = textureValue.Remove( index, 3 );
					}
				}

				//return Texture object or path
				if( propertyInfo != null )
				{
					// A Texture-typed property gets the texture loaded with the attribute's type,
					// or null when the selection is empty.
					if( propertyInfo.PropertyType == typeof( Texture ) )
					{
						if( !string.IsNullOrEmpty( textureValue ) )
							return TextureManager.Instance.Load( textureValue, type );
						else
							return null;
					}
				}
				return textureValue;
			}
			else
			{
				return value;
			}
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
