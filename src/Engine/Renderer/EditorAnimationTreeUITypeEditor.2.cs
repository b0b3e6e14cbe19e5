/*
 * Property-grid editor that opens the shared resource picker in the AnimationTree category on the
 * current string, as a modal dialog. It returns the chosen path if the picker confirms, and
 * otherwise the original value.
 */
using System;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.MathEx;
using Engine.Utils;

namespace Engine.Renderer
{
	public class EditorAnimationTreeUITypeEditor : UITypeEditor
	{
		public EditorAnimationTreeUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string str = (string)value;
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "AnimationTree",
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
