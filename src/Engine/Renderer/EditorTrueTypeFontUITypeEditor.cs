/*
 * Shows the resource picker modally for a TrueTypeFont. It returns the picked string when the
 * picker confirms, and the value as passed in otherwise.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.MathEx;

namespace Engine.Renderer
{
	public class EditorTrueTypeFontUITypeEditor : UITypeEditor
	{
		public EditorTrueTypeFontUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string str = (string)value;
			if( Utils.ResourceUtils.DoUITypeEditorEditValueDelegate( "TrueTypeFont",
				ref str, null ) )
			{
				return str;
			}
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
