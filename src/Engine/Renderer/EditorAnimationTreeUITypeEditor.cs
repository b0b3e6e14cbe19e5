/*
 * Property-grid editor that opens a modal resource picker for an animation tree path. It finds the
 * reflected property behind the grid row to see whether SupportRelativePathAttribute allows
 * relative paths. It then passes the current string to ResourceUtils and returns the picked path
 * only when the picker reports success; otherwise the original value comes back.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Reflection;
using System.Windows.Forms;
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
			//get whether support a relative path
			PropertyInfo property = null;
			_IWrappedPropertyDescriptor oWrappedPropertyDescriptor;
			// Any failure in the lookup, such as a null context or an ambiguous property name, is
			// swallowed and leaves property null, which turns relative paths off.
			try
			{
				oWrappedPropertyDescriptor = context.PropertyDescriptor as _IWrappedPropertyDescriptor;
				if( oWrappedPropertyDescriptor != null )
					property = oWrappedPropertyDescriptor.GetWrappedProperty();
				else
					property = context.Instance.GetType().GetProperty( context.PropertyDescriptor.Name );
			}
			catch( Exception )
			{
			}
			bool supportRelativePath = false;
			if( property != null )
			{
				if( property.GetCustomAttributes( typeof( SupportRelativePathAttribute ), true ).Length != 0 )
					supportRelativePath = true;
			}

			var value2 = (string)value;
			if( ResourceUtils.DoUITypeEditorEditValueDelegate( "AnimationTree", ref value2, null, supportRelativePath ) )
				return value2;

			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
