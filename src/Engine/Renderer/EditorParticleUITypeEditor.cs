/*
 * Property-grid editor for a particle template name. It looks up the file that defines the current
 * template, opens the modal resource dialog on it, and converts a chosen file back into the
 * template name read from that file. A cleared choice gives an empty name.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;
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
			string templateName = (string)value;

			string value2 = "";
			if( templateName != null && templateName != "" )
			{
				value2 = RendererWorld.Instance._GetParticleFilePathByName( templateName );
				// Forward slashes become backslashes before the path goes to the picker, as in the
				// material editor.
				value2 = value2.Replace( '/', '\\' );
			}

			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "ParticleSystem", ref value2, null, false ) )
			{
				if( string.IsNullOrEmpty( value2 ) )
					return "";

				return ParticleSystemManager.Instance.ReadTemplateNameFromFile( value2 );
			}

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
