/*
 * Serves as the base for per-compositor settings and copies the object's public writable
 * properties to and from TextBlock attributes named after each property, using reflection. Load
 * and Save go through virtual OnLoad and OnSave so subclasses can extend the behaviour. The Name
 * property and any property marked Browsable(false) are skipped in both directions.
 */
namespace Engine.Renderer;

using System;
using System.Reflection;
using System.ComponentModel;
using Engine.Utils;

public class CompositorParameters
{
	[Category( "_General" )]
	public string Name { get { return compositorName; } }

	[Category( "_General" )]
	[DefaultValue( true )]
	public bool Enabled
	{
		get { return enabled; }
		set { enabled = value; }
	}

	/// <summary>
	/// Empty until _SetName is called; it is used by ToString and by the load warnings.
	/// </summary>
	internal string compositorName = "";
	bool enabled = true;

	public CompositorParameters()
	{
	}

	public void _SetName( string value )
	{
		compositorName = value;
	}

	public override string ToString()
	{
		// For example, a compositor named "Blur" that is disabled yields "Blur (Disabled)".
		string s = compositorName;
		if( !Enabled )
			s += " (Disabled)";
		return s;
	}

	protected virtual bool OnLoad( TextBlock block )
	{
		// GetType() is used here, so the properties of a subclass are included as well.
		foreach( PropertyInfo property in GetType().GetProperties() )
		{
			if( property.CanWrite )
			{
				//check Browsable attribute
				var bs = (BrowsableAttribute[])property.
					GetCustomAttributes( typeof( BrowsableAttribute ), true );
				// A property with any Browsable(false) attribute is skipped; a property with no
				// Browsable attribute at all is processed.
				if( bs.Length != 0 )
				{
					bool writeProperty = true;
					foreach( var b in bs )
					{
						if( !b.Browsable )
							writeProperty = false;
					}
					if( !writeProperty )
						continue;
				}

				if( property.Name != "Name" )
				{
					if( block.IsAttributeExist( property.Name ) )
					{
						string valueString = block.GetAttribute( property.Name );
						try
						{
							// Strings are assigned unchanged. Other types are converted by
							// SimpleTypesUtils, and a null conversion result only logs a warning,
							// so the property keeps its current value.
							if( property.PropertyType == typeof( string ) )
							{
								property.SetValue( this, valueString, null );
							}
							else
							{
								object value =
									SimpleTypesUtils.GetSimpleTypeValue( property.PropertyType, valueString );
								if( value == null )
								{
									Log.Warning( "Invalid parameter \"{0}\" for \"{1}\" compositor.",
										property.Name, compositorName );
								}
								else
									property.SetValue( this, value, null );
							}
						}
						catch( FormatException e )
						{
							// Only a FormatException is caught and logged; any other exception
							// from conversion or from the setter propagates out of Load.
							Log.Warning( "Invalid parameter \"{0}\" for \"{1}\" compositor ({2}).",
								property.Name, compositorName, e.Message );
						}
					}
				}
			}
		}

		// Returns true even when some attributes produced warnings.
		return true;
	}

	protected virtual void OnSave( TextBlock block )
	{
		foreach( PropertyInfo property in GetType().GetProperties() )
		{
			if( property.CanWrite )
			{
				//check Browsable attribute
				var bs = (BrowsableAttribute[])property.
					GetCustomAttributes( typeof( BrowsableAttribute ), true );
				if( bs.Length != 0 )
				{
					bool writeProperty = true;
					foreach( var b in bs )
					{
						if( !b.Browsable )
							writeProperty = false;
					}
					if( !writeProperty )
						continue;
				}

				if( property.Name != "Name" )
				{
					object value = property.GetValue( this, null );
					// A property whose current value is null is not written, so that attribute is
					// absent from the saved block.
					if( value != null )
						block.SetAttribute( property.Name, value.ToString() );
				}
			}
		}
	}

	public bool Load( TextBlock block ) { return OnLoad( block ); }
	public void Save( TextBlock block ) { OnSave( block ); }
}
