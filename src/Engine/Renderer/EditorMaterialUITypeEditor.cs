/*
 * Property-grid editor for a material name. It turns the current name into the file that defines
 * it, lets the user pick a file in a modal resource dialog, and turns the chosen file back into a
 * material name. A cancelled dialog returns the original value, and a cleared choice returns an
 * empty name.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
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
			string materialName = (string)value;

			//calculate the value
			string value2 = "";
			if( materialName != null && materialName != "" )
			{
				Material material = MaterialManager.Instance.GetByName( materialName );
				if( material != null )
				{
					// Materials generated from a high-level material file point the picker at that
					// owner file instead of their own file name.
					if( material._OwnerHighLevelMaterialFileName != null )
						value2 = material._OwnerHighLevelMaterialFileName;
					else
						value2 = material.FileName;

					value2 = value2.Replace( '/', '\\' );
				}
			}

			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "Material", ref value2, null, false ) )
			{
				if( string.IsNullOrEmpty( value2 ) )
					return "";

				//high level material
				if( System.IO.Path.GetExtension( value2 ).ToLower() == ".highmaterial" )
					return HighLevelMaterialManager.Instance.ReadMaterialNameFromFile( value2 );

				//simple materials
				string[] materials = MaterialManager.Instance.ReadMaterialNamesFromFile( value2 );
				// A plain material file may define several materials; only the first is taken, and
				// a file with none gives an empty name.
				if( materials.Length > 0 )
					return materials[ 0 ];
				return "";
			}

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
