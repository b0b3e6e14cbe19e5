using System;
using System.Drawing.Design;
using System.ComponentModel;
using Engine.Utils;

namespace Engine.Renderer.ModelImporting
{
	/// <summary>
	/// Picks the source file of a 3D model (the file a model import configuration imports) through
	/// the host editor's resource dialog.
	/// </summary>
	public class Editor3DModelSourceUITypeEditor : UITypeEditor
	{
		public Editor3DModelSourceUITypeEditor()
		{
		}

		public override object EditValue( ITypeDescriptorContext context, IServiceProvider provider, object value )
		{
			string str = (string)value;
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "3DModelSource",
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
