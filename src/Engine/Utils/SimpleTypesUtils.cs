using System;
using System.ComponentModel;
using System.Globalization;
using System.Reflection;

namespace Engine.Utils
{
	public static class SimpleTypesUtils
	{
		/// <summary>
		/// Reads a value of a simple type from text: a string, a number, a bool, an enumeration
		/// member, or a type with a static Parse( string ) method such as the vectors and colors of
		/// Engine.MathEx. Numbers use the invariant culture. Returns null when the text is not a value
		/// of the type.
		/// </summary>
		public static object GetSimpleTypeValue( Type type, string value )
		{
			try
			{
				if( type == typeof( string ) )
					return value;
				if( type.IsEnum )
					return Enum.Parse( type, value );
				if( type.IsPrimitive || type == typeof( decimal ) )
					return Convert.ChangeType( value, type, CultureInfo.InvariantCulture );

				MethodInfo parse = type.GetMethod( "Parse", BindingFlags.Public | BindingFlags.Static, null,
					new Type[] { typeof( string ) }, null );
				if( parse != null && parse.ReturnType == type )
					return parse.Invoke( null, new object[] { value } );
			}
			catch
			{
			}
			return null;
		}
	}
}
