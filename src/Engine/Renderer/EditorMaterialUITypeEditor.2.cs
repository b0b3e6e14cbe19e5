/*
 * Property-grid editor for material names. It turns the current name into the file that defines
 * it, lets the resource picker choose a file, and reads a material name back from the chosen file.
 */
using System;
using System.IO;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public class EditorMaterialUITypeEditor : UITypeEditor
	{
		public EditorMaterialUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string str = (string)value;
			string fileName = "";
			if( !string.IsNullOrEmpty( str ) )
			{
				Material material = MaterialManager.Instance.GetByName( str );
				if( material != null )
				{
					// A material owned by a high-level material file opens at that file. Slashes
					// become backslashes, so Models/Box.material becomes Models\Box.material.
					if( material._OwnerHighLevelMaterialFileName != null )
						fileName = material._OwnerHighLevelMaterialFileName;
					else
						fileName = material.FileName;
					fileName = fileName.Replace( '/', '\\' );
				}
			}

			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "Material",
				ref fileName, null ) )
			{
				if( string.IsNullOrEmpty( fileName ) )
					return "";

				// The extension check ignores case. For other files the first material name is
				// taken, or an empty string if the file declares none.
				if( Path.GetExtension( fileName ).ToLower() == ".highmaterial" )
					return HighLevelMaterialManager.Instance.ReadMaterialNameFromFile( fileName );
				else
				{
					string[] names = MaterialManager.Instance.ReadMaterialNamesFromFile( fileName );
					if( names.Length > 0 )
						return names[ 0 ];
					else
						return "";
				}
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
