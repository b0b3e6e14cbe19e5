/*
 * Stores compiled shader programs in a cache keyed by source, target, defines and entry point,
 * saves the cache as a zip file, and checks that a reload gives back the same bytes for each key.
 * Add passes a program's bytes to AddShaderProgram through unmanaged memory. Get reads a program
 * back with GetShaderProgram, frees the native block and turns a miss into null. The round-trip
 * tests build a cache, save it in a folder of their own, reload it and compare programs with
 * AssertHolds. The include tests also open the saved zip and read its index directly.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Engine.Renderer;
using Engine.Utils;
using ICSharpCode.SharpZipLib.Zip;
using Xunit;

namespace Renderer.Tests
{
	public class ShaderCacheFileTests : IDisposable
	{
		const string source = "float4 main( float2 uv : TEXCOORD0 ) : COLOR\n{\n\treturn float4( uv, 0, 1 );\n}\n";
		const string otherSource = "float4 main() : COLOR { return 0; }";

		//source, target, defines, entry point, program bytes
		static readonly object[][] programs =
		{
			new object[] { source, "ps_2_0", "", "main", new byte[] { 1, 2, 3, 4, 5 } },
			new object[] { source, "ps_3_0", "SHADOWS=1", "main", new byte[] { 9, 8, 7 } },
			//same bytes as the first program: stored once
			new object[] { otherSource, "ps_2_0", "", "main", new byte[] { 1, 2, 3, 4, 5 } },
		};

		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets a fresh folder with a GUID
		/// in its name, deleted again in Dispose.
		/// </summary>
		TempFolder tempFolder = new TempFolder( nameof( ShaderCacheFileTests ) );

		public void Dispose()
		{
			tempFolder.Dispose();
		}

		/// <summary>
		/// Internal so the include tests can add programs too. The bytes sit in a block from
		/// AllocHGlobal that is freed as soon as AddShaderProgram returns, so the later reads of
		/// the cache can only match if the cache copied them by then.
		/// </summary>
		internal static void Add( _ShaderCacheFile cache, object[] program )
		{
			byte[] bytes = (byte[])program[ 4 ];
			IntPtr data = Marshal.AllocHGlobal( bytes.Length );
			try
			{
				Marshal.Copy( bytes, 0, data, bytes.Length );
				cache.AddShaderProgram( (string)program[ 0 ], (string)program[ 1 ], (string)program[ 2 ],
					(string)program[ 3 ], data, bytes.Length );
			}
			finally
			{
				Marshal.FreeHGlobal( data );
			}
		}

		/// <summary>
		/// A miss shows as a zero pointer with a size of 0 and is returned as null. A hit is copied
		/// into a managed array before the native block is released with NativeUtils.Free.
		/// </summary>
		static byte[] Get( _ShaderCacheFile cache, string source, string target, string defines, string entryPoint )
		{
			IntPtr data;
			int dataSize;
			cache.GetShaderProgram( source, target, defines, entryPoint, out data, out dataSize );
			if( data == IntPtr.Zero )
			{
				Assert.Equal( 0, dataSize );
				return null;
			}
			byte[] bytes = new byte[ dataSize ];
			Marshal.Copy( data, bytes, 0, dataSize );
			NativeUtils.Free( data );
			return bytes;
		}

		static void AssertHolds( _ShaderCacheFile cache, object[] program )
		{
			Assert.Equal( (byte[])program[ 4 ], Get( cache, (string)program[ 0 ], (string)program[ 1 ],
				(string)program[ 2 ], (string)program[ 3 ] ) );
		}

		[Theory]
		[InlineData( true )]
		[InlineData( false )]
		public void SavedProgramsLoadBack( bool compress )
		{
			_ShaderCacheFile cache = _ShaderCacheFile.Create();
			foreach( object[] program in programs )
				Add( cache, program );

			string fileName = Path.Combine( tempFolder.path, "test.shaderCache" );
			cache.Save( fileName, compress );

			_ShaderCacheFile loaded = _ShaderCacheFile.Load( fileName, true );
			Assert.NotNull( loaded );
			// Two programs share their bytes, yet the count is still 3: it counts keys, not
			// distinct byte arrays.
			Assert.Equal( programs.Length, loaded.ProgramCount );
			foreach( object[] program in programs )
				AssertHolds( loaded, program );

			//not held: another entry point, an unknown source
			Assert.Null( Get( loaded, source, "ps_2_0", "", "other" ) );
			// The same target, defines and entry point with a source the cache never saw is also a
			// miss.
			Assert.Null( Get( loaded, "unknown source", "ps_2_0", "", "main" ) );
		}

		[Fact]
		public void WritableLoadedCacheTakesMoreProgramsAndSavesAll()
		{
			string fileName = Path.Combine( tempFolder.path, "test.shaderCache" );
			_ShaderCacheFile cache = _ShaderCacheFile.Create();
			Add( cache, programs[ 0 ] );
			Add( cache, programs[ 1 ] );
			cache.Save( fileName, true );

			// Loaded with false, the cache accepts Add calls, and the file saved from it must hold
			// the two earlier programs plus the two added: 4 in all.
			_ShaderCacheFile writable = _ShaderCacheFile.Load( fileName, false );
			Add( writable, programs[ 2 ] );
			object[] extra = { otherSource, "vs_2_0", "", "main", new byte[] { 42 } };
			Add( writable, extra );
			string fileName2 = Path.Combine( tempFolder.path, "test2.shaderCache" );
			writable.Save( fileName2, false );

			_ShaderCacheFile loaded = _ShaderCacheFile.Load( fileName2, true );
			Assert.Equal( 4, loaded.ProgramCount );
			foreach( object[] program in programs )
				AssertHolds( loaded, program );
			AssertHolds( loaded, extra );
		}

		[Fact]
		public void LoadFailsForFileThatIsNoShaderCache()
		{
			string fileName = Path.Combine( tempFolder.path, "empty.shaderCache" );
			using( var zip = new ZipOutputStream( File.Create( fileName ) ) )
			{
				zip.PutNextEntry( new ZipEntry( "index" ) );
				zip.Write( new byte[] { 5, 1 }, 0, 2 );
			}
			// A zip whose index entry holds only these two bytes is not taken as a cache, and Load
			// returns null.
			Assert.Null( _ShaderCacheFile.Load( fileName, true ) );
		}
	}

	//sources with #include lines: the included files of the data directory are stored in the cache
	[Collection( "VirtualFileSystem" )]
	public class ShaderCacheFileIncludeTests : IDisposable
	{
		/// <summary>
		/// The data folder becomes the resource directory, so Load below finds first.shaderCache by
		/// name alone.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( ShaderCacheFileIncludeTests ), Path.Combine( "Materials", "Common" ) );

		public ShaderCacheFileIncludeTests()
		{
			// Lighting.h includes Fog.h, which lies at the data folder's root, so the cache has to
			// follow a nested include from there.
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Common", "Lighting.h" ), "#include \"Fog.h\"\nfloat3 light;" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Fog.h" ), "float fog;" );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		/// <summary>
		/// Opens the saved zip and reads its index entry in a single Read, which must fill the
		/// buffer. It parses the entry as a DataBlock and returns the includedSourceFiles child,
		/// whose attributes map each included file's name to its text.
		/// </summary>
		static DataBlock ReadSources( string fileName )
		{
			ZipFile zip = new ZipFile( fileName );
			try
			{
				ZipEntry entry = zip.GetEntry( "index" );
				byte[] data = new byte[ entry.Size ];
				using( Stream stream = zip.GetInputStream( entry ) )
					Assert.Equal( data.Length, stream.Read( data, 0, data.Length ) );
				string error;
				return DataBlock.Parse( data, true, out error ).FindChild( "includedSourceFiles" );
			}
			finally
			{
				zip.Close();
			}
		}

		[Fact]
		public void IncludedFilesAreKeptThroughLoadAndSave()
		{
			_ShaderCacheFile cache = _ShaderCacheFile.Create();
			ShaderCacheFileTests.Add( cache, new object[] { "#include \"Materials/Common/Lighting.h\"\nfloat4 main() : COLOR { return 1; }",
				"ps_2_0", "", "main", new byte[] { 1 } } );
			string fileName = Path.Combine( dataFolder.path, "first.shaderCache" );
			cache.Save( fileName, true );

			//a writable load keeps them for the next save
			string fileName2 = Path.Combine( dataFolder.path, "second.shaderCache" );
			// Loaded by name through the resource directory and saved straight away, so the
			// include texts in second.shaderCache can only come from what the load kept.
			_ShaderCacheFile.Load( "first.shaderCache", false ).Save( fileName2, true );

			DataBlock sources = ReadSources( fileName2 );
			// Exactly two entries: Lighting.h from the source and Fog.h from Lighting.h, both
			// named in lower case with backslashes.
			Assert.Equal( 2, sources.Attributes.Count );
			foreach( string name in new[] { "materials\\common\\lighting.h", "fog.h" } )
			{
				ArraySegment<byte> value = sources.GetAttribute( name );
				string text = System.Text.Encoding.UTF8.GetString( value.Array, value.Offset, value.Count );
				Assert.Equal( name == "fog.h" ? "float fog;" : "#include \"Fog.h\"\nfloat3 light;", text );
			}
		}
	}
}
