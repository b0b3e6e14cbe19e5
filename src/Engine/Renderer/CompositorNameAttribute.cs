namespace Engine.Renderer;

using System;

/// <summary>
/// Used to change the name of the compositor type.
/// </summary>
/// <remarks>
/// If it is not changed, the name of the class is used.
/// </remarks>
public sealed class CompositorNameAttribute : Attribute
{
	string value;

	public CompositorNameAttribute( string value )
	{
		this.value = value;
	}

	public string Value
	{
		get { return value; }
	}
}
