using System;
using System.Drawing.Design;

namespace Engine.MathEx
{
	//Property grid editors named by [Editor] attributes of the particle and font properties. Nothing
	//in the renderer opens them; they keep the drop-down-less behaviour of UITypeEditor.

	/// <summary>
	/// Property grid editor of a single value with limits.
	/// </summary>
	public class SingleValueEditor : UITypeEditor
	{
	}

	/// <summary>
	/// Property grid editor of a <see cref="Range"/>.
	/// </summary>
	public class RangeValueEditor : UITypeEditor
	{
	}

	/// <summary>
	/// Property grid editor of a <see cref="Vec2"/>.
	/// </summary>
	public class Vec2ValueEditor : UITypeEditor
	{
	}
}
