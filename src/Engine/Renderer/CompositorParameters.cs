/*
 * Holds the editable settings of one compositor and reads and writes them, by reflection, as
 * attributes of a TextBlock. Load and Save forward to the virtual OnLoad and OnSave. These walk
 * every public writable property of the runtime type, skip non-browsable ones and Name, and map
 * each remaining property to an attribute of the same name. A subclass gains saved settings just
 * by declaring public settable properties.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Engine.MathEx;
using Engine.Utils;
using Engine.FileSystem;

namespace Engine.Renderer
{
	public class CompositorParameters
	{
		internal string _Name = "";

		bool _enabled = true;

		public CompositorParameters() { }

		/// <summary>
		/// Name has no setter, so this is the only public way to set it, and the load and save
		/// loops never touch it.
		/// </summary>
		public void _SetName( string value )
		{
			_Name = value;
		}

		[Category( "_General" )]
		public string Name
		{
			get { return _Name; }
		}

		[Category( "_General" )]
		[DefaultValue( true )]
		public bool Enabled
		{
			get { return _enabled; }
			set { _enabled = value; }
		}

		/// <summary>
		/// For example, a disabled compositor named Bloom shows as "Bloom (Disabled)".
		/// </summary>
		public override string ToString()
		{
			string result = _Name;
			if( !Enabled )
				result += " (Disabled)";
			return result;
		}

		protected virtual bool OnLoad( TextBlock block )
		{
			foreach( PropertyInfo prop in GetType().GetProperties() )
			{
				if( !prop.CanWrite )
					continue;

				// A property is skipped if any of its Browsable attributes says false; a property
				// with no such attribute is kept.
				BrowsableAttribute[] attributes = (BrowsableAttribute[])prop.GetCustomAttributes( typeof( BrowsableAttribute ), true );
				if( attributes.Length != 0 )
				{
					bool browsable = true;
					foreach( BrowsableAttribute attr in attributes )
						if( !attr.Browsable )
							browsable = false;
					if( !browsable )
						continue;
				}

				if( prop.Name == "Name" )
					continue;

				// An attribute missing from the block leaves the property at its current value.
				if( !block.IsAttributeExist( prop.Name ) )
					continue;

				string value = block.GetAttribute( prop.Name );

				try
				{
					// Strings are assigned as they are. Other types go through SimpleTypesUtils,
					// and a null result is logged and leaves the property unchanged. A
					// FormatException is logged, and the loop moves on to the next property.
					if( prop.PropertyType == typeof( string ) )
						prop.SetValue( this, value, null );
					else
					{
						object objValue = SimpleTypesUtils.GetSimpleTypeValue( prop.PropertyType, value );
						if( objValue == null )
						{
							Log.Warning( "Invalid parameter \"{0}\" for \"{1}\" compositor.", prop.Name, _Name );
						}
						else
							prop.SetValue( this, objValue, null );
					}
				}
				catch( FormatException e )
				{
					Log.Warning( "Invalid parameter \"{0}\" for \"{1}\" compositor ({2}).", prop.Name, _Name, e.Message );
				}
			}

			// Returns true even when some values were rejected.
			return true;
		}

		protected virtual void OnSave( TextBlock block )
		{
			foreach( PropertyInfo prop in GetType().GetProperties() )
			{
				if( !prop.CanWrite )
					continue;

				BrowsableAttribute[] attributes = (BrowsableAttribute[])prop.GetCustomAttributes( typeof( BrowsableAttribute ), true );
				if( attributes.Length != 0 )
				{
					bool browsable = true;
					foreach( BrowsableAttribute attr in attributes )
						if( !attr.Browsable )
							browsable = false;
					if( !browsable )
						continue;
				}

				if( prop.Name == "Name" )
					continue;

				// Values are stored through ToString; a null value writes no attribute, so a later
				// Load keeps that property's current value.
				object value = prop.GetValue( this, null );
				if( value != null )
				{
					block.SetAttribute( prop.Name, value.ToString() );
				}
			}
		}

		public bool Load( TextBlock block )
		{
			return OnLoad( block );
		}

		public void Save( TextBlock block )
		{
			OnSave( block );
		}
	}
}
