using System;
using System.IO;
using System.Runtime.InteropServices;
using Engine.Renderer;
using Engine.Utils;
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

		string directory = Path.Combine( Path.GetTempPath(), "ShaderCacheFileTests_" + Guid.NewGuid().ToString( "N" ) );

		public ShaderCacheFileTests()
		{
			Directory.CreateDirectory( directory );
		}

		public void Dispose()
		{
			Directory.Delete( directory, true );
		}

		static void Add( _ShaderCacheFile cache, object[] program )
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

			string fileName = Path.Combine( directory, "test.shaderCache" );
			cache.Save( fileName, compress );

			_ShaderCacheFile loaded = _ShaderCacheFile.Load( fileName, true );
			Assert.NotNull( loaded );
			Assert.Equal( programs.Length, loaded.ProgramCount );
			foreach( object[] program in programs )
				AssertHolds( loaded, program );

			//not held: another entry point, an unknown source
			Assert.Null( Get( loaded, source, "ps_2_0", "", "other" ) );
			Assert.Null( Get( loaded, "unknown source", "ps_2_0", "", "main" ) );
		}

		[Fact]
		public void WritableLoadedCacheTakesMoreProgramsAndSavesAll()
		{
			string fileName = Path.Combine( directory, "test.shaderCache" );
			_ShaderCacheFile cache = _ShaderCacheFile.Create();
			Add( cache, programs[ 0 ] );
			Add( cache, programs[ 1 ] );
			cache.Save( fileName, true );

			_ShaderCacheFile writable = _ShaderCacheFile.Load( fileName, false );
			Add( writable, programs[ 2 ] );
			object[] extra = { otherSource, "vs_2_0", "", "main", new byte[] { 42 } };
			Add( writable, extra );
			string fileName2 = Path.Combine( directory, "test2.shaderCache" );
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
			string fileName = Path.Combine( directory, "empty.shaderCache" );
			using( var zip = new ICSharpCode.SharpZipLib.Zip.ZipOutputStream( File.Create( fileName ) ) )
			{
				zip.PutNextEntry( new ICSharpCode.SharpZipLib.Zip.ZipEntry( "index" ) );
				zip.Write( new byte[] { 5, 1 }, 0, 2 );
			}
			Assert.Null( _ShaderCacheFile.Load( fileName, true ) );
		}
	}
}
