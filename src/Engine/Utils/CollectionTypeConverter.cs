/*
 * Shows a collection in a property grid as a translated "(Collection)" label. An IList value also
 * expands into one read-only child per element, named "[0]", "[1]" and so on. Each child keeps the
 * list and its index and reads the element each time it is asked. Changes made to the list after
 * expansion therefore show up.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.Globalization;

namespace Engine.Utils
{
	/// <summary>
	/// Shows a collection as "(Collection)" that expands into its items, one property per item
	/// named by its index.
	/// </summary>
	public class CollectionTypeConverter : TypeConverter
	{
		class ItemPropertyDescriptor : PropertyDescriptor
		{
			IList list;
			int index;

			public ItemPropertyDescriptor( IList list, int index )
				: base( string.Format( "[{0}]", index ), null )
			{
				this.list = list;
				this.index = index;
			}

			object Item
			{
				// This guards against a list that shrank after expansion. For example, if a
				// three-item list drops to two items, "[2]" shows null.
				get { return index < list.Count ? list[ index ] : null; }
			}

			public override Type ComponentType
			{
				get { return list.GetType(); }
			}

			public override bool IsReadOnly
			{
				get { return true; }
			}

			public override Type PropertyType
			{
				get
				{
					object item = Item;
					// A null or missing element reports object as its type.
					return item != null ? item.GetType() : typeof( object );
				}
			}

			public override AttributeCollection Attributes
			{
				// Every element is marked expandable, so an element that is itself an object can
				// be opened further.
				get { return new AttributeCollection( new TypeConverterAttribute( typeof( ExpandableObjectConverter ) ) ); }
			}

			public override bool CanResetValue( object component )
			{
				return false;
			}

			public override object GetValue( object component )
			{
				return Item;
			}

			public override void ResetValue( object component )
			{
			}

			public override void SetValue( object component, object value )
			{
				// Elements cannot be edited through the grid, matching IsReadOnly.
				throw new NotSupportedException();
			}

			public override bool ShouldSerializeValue( object component )
			{
				return false;
			}
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType == typeof( string ) && value is IEnumerable )
				return ToolsLocalization.Translate( "CollectionTypeConverter", "(Collection)" );
			return base.ConvertTo( context, culture, value, destinationType );
		}

		public override bool GetPropertiesSupported( ITypeDescriptorContext context )
		{
			return true;
		}

		public override PropertyDescriptorCollection GetProperties( ITypeDescriptorContext context, object value, Attribute[] attributes )
		{
			IList list = value as IList;
			// An enumerable that is not an IList still shows the label but has no children.
			if( list == null )
				return PropertyDescriptorCollection.Empty;
			PropertyDescriptor[] properties = new PropertyDescriptor[ list.Count ];
			for( int n = 0; n < list.Count; n++ )
				properties[ n ] = new ItemPropertyDescriptor( list, n );
			return new PropertyDescriptorCollection( properties );
		}
	}
}
