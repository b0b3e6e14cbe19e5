/*
 * Property-grid editor for particle system template names. The current name is mapped to its
 * template file for the resource picker, and on confirmation the template name is read back from
 * the chosen file.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public class EditorParticleUITypeEditor : UITypeEditor
	{
		public EditorParticleUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string str = (string)value;
			string fileName = "";
			if( !string.IsNullOrEmpty( str ) )
			{
				fileName = ParticleSystemManager.Instance.GetTemplateFileName( str );
				fileName = fileName.Replace( '/', '\\' );
			}

			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "ParticleSystem",
				ref fileName, null ) )
			{
				// An empty selection clears the property to an empty string, while cancelling
				// keeps the old value.
				if( string.IsNullOrEmpty( fileName ) )
					return "";
				return ParticleSystemManager.Instance.ReadTemplateNameFromFile( fileName );
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
