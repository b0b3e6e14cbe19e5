using System;
using System.ComponentModel;
using System.Drawing.Design;

namespace Engine.MathEx
{
	//Property grid editors named by [Editor] attributes of the particle and font properties. They
	//offer no UI of their own: the grid then edits the value as text through its type converter.

	/// <summary>
	/// Property grid editor of a single value with limits.
	/// </summary>
	public class SingleValueEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.None;
		}
	}

	/// <summary>
	/// Property grid editor of a <see cref="Range"/>.
	/// </summary>
	public class RangeValueEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.None;
		}
	}

	/// <summary>
	/// Property grid editor of a <see cref="Vec2"/>.
	/// </summary>
	public class Vec2ValueEditor : UITypeEditor
	{
		public override UITypeEditorEditStyle GetEditStyle( ITypeDescriptorContext context )
		{
			return UITypeEditorEditStyle.None;
		}
	}
}
