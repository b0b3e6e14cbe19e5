/*
 * Checks that a TextBlock tree survives a dump and a parse and that Parse reads hand-written text
 * or rejects broken text. Each test builds or writes text, parses it with the error as an out
 * string, and compares names, data, attributes and children.
 */
using System;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	public class TextBlockTests
	{
		[Fact]
		public void DumpParsesBackWithNestingAndEscaping()
		{
			TextBlock root = new TextBlock();
			root.SetAttribute( "version", "2" );
			TextBlock material = root.AddChild( "highLevelMaterial", "My \"red\" material" );
			material.SetAttribute( "template", "ShaderBaseMaterial" );
			material.SetAttribute( "diffuseColor", "1 0 0 1" );
			material.SetAttribute( "empty", "" );
			// The value holds characters that have a meaning in the format: =, braces, a tab, //,
			// a backslash, a line break and a trailing space.
			material.SetAttribute( "odd value", "a = {b}\t// not a comment\\\r\nnext line " );
			TextBlock pass = material.AddChild( "pass" );
			pass.AddChild( "texture", "Textures\\red.png" ).SetAttribute( "index", "0" );
			root.AddChild( "second" );

			string error;
			TextBlock parsed = TextBlock.Parse( root.DumpToString(), out error );
			Assert.Null( error );

			Assert.Equal( "2", parsed.GetAttribute( "version" ) );
			Assert.Equal( 2, parsed.Children.Count );
			TextBlock m = parsed.Children[ 0 ];
			Assert.Equal( "highLevelMaterial", m.Name );
			Assert.Equal( "My \"red\" material", m.Data );
			string[] names = new string[ m.Attributes.Count ];
			for( int n = 0; n < names.Length; n++ )
				names[ n ] = m.Attributes[ n ].Name;
			// Attributes keep the order they were set in.
			Assert.Equal( new[] { "template", "diffuseColor", "empty", "odd value" }, names );
			Assert.Equal( "1 0 0 1", m.GetAttribute( "diffuseColor" ) );
			Assert.True( m.IsAttributeExist( "empty" ) );
			// An empty value still exists, so the default is not used.
			Assert.Equal( "", m.GetAttribute( "empty", "default" ) );
			Assert.Equal( "a = {b}\t// not a comment\\\r\nnext line ", m.GetAttribute( "odd value" ) );
			TextBlock texture = m.FindChild( "pass" ).FindChild( "texture" );
			Assert.Equal( "Textures\\red.png", texture.Data );
			Assert.Equal( "0", texture.GetAttribute( "index" ) );
			Assert.Equal( "second", parsed.Children[ 1 ].Name );
			// Dumping the parsed tree gives the same text as the first dump.
			Assert.Equal( root.DumpToString(), parsed.DumpToString() );
		}

		[Fact]
		public void ParsesHandWrittenText()
		{
			string text =
				"// renderer settings\n" +
				"lights { attenuationRangeLimit = 0.02 }\n" +
				"octreeSceneGraph\n" +
				"{\n" +
				"\tminimalNodeSize = 10 10 10   // a vector\n" +
				"\tname = \"quoted\"\n" +
				"\tname = replaced\n" +
				"\titem Some data with spaces {\n" +
				"\t}\n" +
				"}\n";

			string error;
			TextBlock root = TextBlock.Parse( text, out error );
			Assert.Null( error );
			Assert.Equal( "0.02", root.FindChild( "lights" ).GetAttribute( "attenuationRangeLimit" ) );
			TextBlock block = root.FindChild( "octreeSceneGraph" );
			Assert.Equal( "10 10 10", block.GetAttribute( "minimalNodeSize" ) );
			// The second name replaces the first, so the block keeps 2 attributes, not 3.
			Assert.Equal( "replaced", block.GetAttribute( "name" ) );
			Assert.Equal( 2, block.Attributes.Count );
			// The data after a child's name runs up to the brace, spaces included.
			Assert.Equal( "Some data with spaces", block.FindChild( "item" ).Data );
			Assert.Null( block.FindChild( "missing" ) );
			// A missing attribute reads as an empty string, while a missing child reads as null.
			Assert.Equal( "", block.GetAttribute( "missing" ) );
		}

		/// <summary>
		/// Broken in turn: a block that is never closed, a close with no block, an unclosed quote,
		/// and a name with data but no braces.
		/// </summary>
		[Theory]
		[InlineData( "block\n{\n\ta = 1\n" )]
		[InlineData( "a = 1\n}\n" )]
		[InlineData( "a = \"open\n" )]
		[InlineData( "block data\n" )]
		public void RejectsBrokenText( string text )
		{
			string error;
			Assert.Null( TextBlock.Parse( text, out error ) );
			Assert.NotNull( error );
		}
	}
}
