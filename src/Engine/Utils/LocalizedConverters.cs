/*
 * These converters show bools and enum values as translated text and turn that text back into
 * values. Both converters compare against the current translation. Any text they do not recognise
 * goes to the base converter's normal parsing.
 */
using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Engine.Utils
{
	/// <summary>
	/// Shows a bool as the translated "True" or "False" and reads either form back.
	/// </summary>
	public class LocalizedBooleanConverter : BooleanConverter
	{
		static string GetText( bool value )
		{
			return ToolsLocalization.Translate( "LocalizedBooleanConverter", value ? "True" : "False" );
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType == typeof( string ) && value is bool )
				return GetText( (bool)value );
			return base.ConvertTo( context, culture, value, destinationType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			string text = value as string;
			if( text != null )
			{
				// The comparison uses the current language's words, so "True" saved under another
				// language falls through to the base parser.
				if( text == GetText( true ) )
					return true;
				if( text == GetText( false ) )
					return false;
			}
			return base.ConvertFrom( context, culture, value );
		}
	}

	/// <summary>
	/// Shows an enumeration value by the LocalizedDisplayNameAttribute of its member, where it has
	/// one, and reads that name back.
	/// </summary>
	public class LocalizedEnumConverter : EnumConverter
	{
		public LocalizedEnumConverter( Type type )
			: base( type )
		{
		}

		/// <summary>
		/// A member's display name comes from its first LocalizedDisplayNameAttribute, translated;
		/// a member without one shows its field name.
		/// </summary>
		string GetDisplayName( FieldInfo field )
		{
			object[] attributes = field.GetCustomAttributes( typeof( LocalizedDisplayNameAttribute ), false );
			if( attributes.Length != 0 )
				return ( (LocalizedDisplayNameAttribute)attributes[ 0 ] ).DisplayName;
			return field.Name;
		}

		public override object ConvertTo( ITypeDescriptorContext context, CultureInfo culture, object value, Type destinationType )
		{
			if( destinationType == typeof( string ) && value != null && value.GetType() == EnumType )
			{
				// Enum.GetName gives null for a value that is not a single named member, such as
				// combined flags. The empty name then finds no field, and base conversion is used.
				FieldInfo field = EnumType.GetField( Enum.GetName( EnumType, value ) ?? "" );
				if( field != null )
					return GetDisplayName( field );
			}
			return base.ConvertTo( context, culture, value, destinationType );
		}

		public override object ConvertFrom( ITypeDescriptorContext context, CultureInfo culture, object value )
		{
			string text = value as string;
			if( text != null )
			{
				// Every public static field of an enum is one of its members. The first member
				// whose display name matches wins, so duplicate names resolve to the earlier
				// field.
				foreach( FieldInfo field in EnumType.GetFields( BindingFlags.Public | BindingFlags.Static ) )
				{
					if( GetDisplayName( field ) == text )
						return field.GetValue( null );
				}
			}
			return base.ConvertFrom( context, culture, value );
		}
	}
}
