using System;
using System.Reflection;

namespace Engine.Utils
{
	/// <summary>
	/// A property descriptor of an editor's property grid that stands for a property of another
	/// object; UITypeEditors ask it for that property to read its attributes.
	/// </summary>
	public interface _IWrappedPropertyDescriptor
	{
		PropertyInfo GetWrappedProperty();
	}
}
