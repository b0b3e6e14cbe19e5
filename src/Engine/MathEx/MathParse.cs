/*
 * Splits text on spaces, tabs and line breaks, drops empty pieces, and parses exactly count floats
 * with the invariant culture. For example, "1 2  3" yields three values, and a comma decimal
 * separator fails.
 */
using System;
using System.Globalization;

namespace Engine.MathEx
{
	//reads the space separated numbers written by the ToString() methods of the math types
	static class MathParse
	{
		static readonly char[] separators = new char[] { ' ', '\t', '\r', '\n' };

		public static float[] Floats( string text, int count, string typeName )
		{
			if( text == null )
				throw new ArgumentNullException( "text" );
			string[] parts = text.Split( separators, StringSplitOptions.RemoveEmptyEntries );
			// Too few or too many numbers throw FormatException naming typeName; a malformed piece
			// makes float.Parse throw.
			if( parts.Length != count )
				throw new FormatException( string.Format( "Cannot parse \"{0}\" as {1}: {2} numbers expected.", text, typeName, count ) );
			float[] result = new float[ count ];
			for( int n = 0; n < count; n++ )
				result[ n ] = float.Parse( parts[ n ], NumberStyles.Float, CultureInfo.InvariantCulture );
			return result;
		}
	}
}
