using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text;

namespace Engine.Utils
{
	/// <summary>
	/// A block of a text file: a name, an optional data string, attributes (name = value) and child
	/// blocks. The root block of a file has no name; its children are the blocks of the file.
	/// </summary>
	/// <remarks>
	/// The text form, as DumpToString writes it and Parse reads it:
	/// <code>
	/// highLevelMaterial MyMaterial
	/// {
	/// 	template = ShaderBaseMaterial
	/// 	diffuseColor = "1 1 1 1"
	/// 	child
	/// 	{
	/// 	}
	/// }
	/// </code>
	/// A name, data or value that is empty or holds spaces, quotes, braces, '=' or line breaks is
	/// written in double quotes, with \" \\ \n \r \t escapes. Parse also takes an unquoted value or
	/// data that runs with its spaces to the end of the line (or to a '{' or '}'), and skips
	/// // comments.
	/// </remarks>
	public class TextBlock
	{
		string name = "";
		string data = "";
		List<TextBlock> children = new List<TextBlock>();
		ReadOnlyCollection<TextBlock> childrenReadOnly;
		List<Attribute> attributes = new List<Attribute>();
		ReadOnlyCollection<Attribute> attributesReadOnly;

		////////////////////////////////////////////

		public sealed class Attribute
		{
			internal string name;
			internal string value;

			internal Attribute( string name, string value )
			{
				this.name = name;
				this.value = value;
			}

			public string Name
			{
				get { return name; }
			}

			public string Value
			{
				get { return value; }
			}

			public override string ToString()
			{
				return string.Format( "{0} = {1}", name, value );
			}
		}

		////////////////////////////////////////////

		public TextBlock()
		{
			childrenReadOnly = new ReadOnlyCollection<TextBlock>( children );
			attributesReadOnly = new ReadOnlyCollection<Attribute>( attributes );
		}

		public string Name
		{
			get { return name; }
			set { name = value ?? ""; }
		}

		public string Data
		{
			get { return data; }
			set { data = value ?? ""; }
		}

		public IList<TextBlock> Children
		{
			get { return childrenReadOnly; }
		}

		public IList<Attribute> Attributes
		{
			get { return attributesReadOnly; }
		}

		public TextBlock AddChild( string name, string data )
		{
			TextBlock child = new TextBlock();
			child.Name = name;
			child.Data = data;
			children.Add( child );
			return child;
		}

		public TextBlock AddChild( string name )
		{
			return AddChild( name, "" );
		}

		/// <summary>
		/// Returns the first child block with the name, or null.
		/// </summary>
		public TextBlock FindChild( string name )
		{
			foreach( TextBlock child in children )
			{
				if( child.name == name )
					return child;
			}
			return null;
		}

		Attribute FindAttribute( string name )
		{
			foreach( Attribute attribute in attributes )
			{
				if( attribute.name == name )
					return attribute;
			}
			return null;
		}

		public bool IsAttributeExist( string name )
		{
			return FindAttribute( name ) != null;
		}

		public string GetAttribute( string name, string defaultValue )
		{
			Attribute attribute = FindAttribute( name );
			if( attribute == null )
				return defaultValue;
			return attribute.value;
		}

		/// <summary>
		/// Returns the value of the attribute, or an empty string when the block has no such attribute.
		/// </summary>
		public string GetAttribute( string name )
		{
			return GetAttribute( name, "" );
		}

		/// <summary>
		/// Sets the value of the attribute, adding the attribute when the block does not have it yet.
		/// </summary>
		public void SetAttribute( string name, string value )
		{
			if( value == null )
				value = "";
			Attribute attribute = FindAttribute( name );
			if( attribute != null )
				attribute.value = value;
			else
				attributes.Add( new Attribute( name, value ) );
		}

		public override string ToString()
		{
			if( data != "" )
				return string.Format( "{0} {1}", name, data );
			return name;
		}

		////////////////////////////////////////////
		//dump

		//a name ends at a space; a value or data runs to the end of the line
		static bool NeedQuotes( string text, bool name )
		{
			if( text.Length == 0 )
				return true;
			if( char.IsWhiteSpace( text[ 0 ] ) || char.IsWhiteSpace( text[ text.Length - 1 ] ) )
				return true;
			foreach( char c in text )
			{
				if( c == '"' || c == '\\' || c == '{' || c == '}' || c == '=' || c == '\n' || c == '\r' || c == '\t' )
					return true;
				if( name && char.IsWhiteSpace( c ) )
					return true;
			}
			return text.Contains( "//" );
		}

		static string Quote( string text )
		{
			StringBuilder builder = new StringBuilder( text.Length + 2 );
			builder.Append( '"' );
			foreach( char c in text )
			{
				switch( c )
				{
				case '"': builder.Append( "\\\"" ); break;
				case '\\': builder.Append( "\\\\" ); break;
				case '\n': builder.Append( "\\n" ); break;
				case '\r': builder.Append( "\\r" ); break;
				case '\t': builder.Append( "\\t" ); break;
				default: builder.Append( c ); break;
				}
			}
			builder.Append( '"' );
			return builder.ToString();
		}

		static string Word( string text, bool name )
		{
			return NeedQuotes( text, name ) ? Quote( text ) : text;
		}

		void DumpContent( StringBuilder builder, int level )
		{
			string tabs = new string( '\t', level );
			foreach( Attribute attribute in attributes )
			{
				builder.Append( tabs );
				builder.Append( Word( attribute.name, true ) );
				builder.Append( " = " );
				builder.Append( Word( attribute.value, false ) );
				builder.Append( "\r\n" );
			}
			foreach( TextBlock child in children )
			{
				builder.Append( tabs );
				builder.Append( Word( child.name, true ) );
				if( child.data != "" )
				{
					builder.Append( ' ' );
					builder.Append( Word( child.data, false ) );
				}
				builder.Append( "\r\n" );
				builder.Append( tabs );
				builder.Append( "{\r\n" );
				child.DumpContent( builder, level + 1 );
				builder.Append( tabs );
				builder.Append( "}\r\n" );
			}
		}

		/// <summary>
		/// Writes the attributes and child blocks of this block as text that Parse reads back.
		/// </summary>
		public string DumpToString()
		{
			StringBuilder builder = new StringBuilder();
			DumpContent( builder, 0 );
			return builder.ToString();
		}

		////////////////////////////////////////////
		//parse

		class Parser
		{
			string text;
			int position;
			int line = 1;
			public string error;

			public Parser( string text )
			{
				this.text = text;
			}

			bool EndOfText
			{
				get { return position >= text.Length; }
			}

			char Current
			{
				get { return text[ position ]; }
			}

			bool IsCommentStart()
			{
				return Current == '/' && position + 1 < text.Length && text[ position + 1 ] == '/';
			}

			void SkipComment()
			{
				while( !EndOfText && Current != '\n' )
					position++;
			}

			//skips spaces, line breaks and comments
			void SkipSpaces()
			{
				while( !EndOfText )
				{
					if( Current == '\n' )
					{
						line++;
						position++;
					}
					else if( char.IsWhiteSpace( Current ) )
						position++;
					else if( IsCommentStart() )
						SkipComment();
					else
						break;
				}
			}

			//skips spaces and comments, stops at the end of the line
			void SkipSpacesInLine()
			{
				while( !EndOfText && Current != '\n' )
				{
					if( char.IsWhiteSpace( Current ) )
						position++;
					else if( IsCommentStart() )
						SkipComment();
					else
						break;
				}
			}

			bool SetError( string text )
			{
				error = string.Format( "Line {0}: {1}", line, text );
				return false;
			}

			bool ReadQuoted( out string result )
			{
				result = null;
				StringBuilder builder = new StringBuilder();
				position++;
				while( true )
				{
					if( EndOfText )
						return SetError( "Unterminated quoted string." );
					char c = Current;
					position++;
					if( c == '"' )
						break;
					if( c == '\n' )
						line++;
					if( c == '\\' )
					{
						if( EndOfText )
							return SetError( "Unterminated quoted string." );
						c = Current;
						position++;
						switch( c )
						{
						case 'n': c = '\n'; break;
						case 'r': c = '\r'; break;
						case 't': c = '\t'; break;
						}
					}
					builder.Append( c );
				}
				result = builder.ToString();
				return true;
			}

			//a name: a quoted string or a word that ends at a space, quote, brace or '='
			bool ReadName( out string result )
			{
				if( Current == '"' )
					return ReadQuoted( out result );
				int start = position;
				while( !EndOfText && !char.IsWhiteSpace( Current ) && Current != '"' && Current != '{' &&
					Current != '}' && Current != '=' && !IsCommentStart() )
				{
					position++;
				}
				result = text.Substring( start, position - start );
				if( result.Length == 0 )
					return SetError( string.Format( "Unexpected character '{0}'.", Current ) );
				return true;
			}

			//a value or data: a quoted string, or the rest of the line up to a brace or a comment
			bool ReadValue( out string result )
			{
				if( !EndOfText && Current == '"' )
					return ReadQuoted( out result );
				int start = position;
				while( !EndOfText && Current != '\n' && Current != '{' && Current != '}' && !IsCommentStart() )
					position++;
				result = text.Substring( start, position - start ).Trim();
				return true;
			}

			public bool ParseContent( TextBlock block, bool root )
			{
				while( true )
				{
					SkipSpaces();

					if( EndOfText )
					{
						if( !root )
							return SetError( string.Format( "Block \"{0}\" is not closed.", block.Name ) );
						return true;
					}

					if( Current == '}' )
					{
						if( root )
							return SetError( "Unexpected '}'." );
						position++;
						return true;
					}

					string name;
					if( !ReadName( out name ) )
						return false;

					SkipSpacesInLine();
					if( EndOfText || Current == '\n' )
						SkipSpaces();
					if( EndOfText )
						return SetError( string.Format( "Unexpected end of text after \"{0}\".", name ) );

					if( Current == '=' )
					{
						//attribute
						position++;
						SkipSpacesInLine();
						string value;
						if( !ReadValue( out value ) )
							return false;
						block.SetAttribute( name, value );
						continue;
					}

					//child block
					string data = "";
					if( Current != '{' )
					{
						if( !ReadValue( out data ) )
							return false;
						SkipSpaces();
						if( EndOfText || Current != '{' )
							return SetError( string.Format( "'{{' expected after \"{0}\".", name ) );
					}
					position++;

					TextBlock child = block.AddChild( name, data );
					if( !ParseContent( child, false ) )
						return false;
				}
			}
		}

		/// <summary>
		/// Reads text in the form that DumpToString writes. Returns the root block, or null with the
		/// reason in error.
		/// </summary>
		public static TextBlock Parse( string text, out string error )
		{
			TextBlock root = new TextBlock();
			Parser parser = new Parser( text );
			if( !parser.ParseContent( root, true ) )
			{
				error = parser.error;
				return null;
			}
			error = null;
			return root;
		}
	}
}
