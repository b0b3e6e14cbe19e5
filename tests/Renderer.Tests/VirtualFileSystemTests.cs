using System;
using System.IO;
using Engine.FileSystem;
using Xunit;

namespace Renderer.Tests
{
	//VirtualFileSystem.ResourceDirectoryPath is global: tests that set it run in this collection.
	[CollectionDefinition( "VirtualFileSystem", DisableParallelization = true )]
	public class VirtualFileSystemCollection
	{
	}

	[Collection( "VirtualFileSystem" )]
	public class VirtualFileSystemTests : IDisposable
	{
		string directory = Path.Combine( Path.GetTempPath(), "VirtualFileSystemTests_" + Guid.NewGuid().ToString( "N" ) );

		public VirtualFileSystemTests()
		{
			Directory.CreateDirectory( Path.Combine( directory, "Materials", "Common" ) );
			File.WriteAllText( Path.Combine( directory, "Materials", "Common", "Red.highMaterial" ), "red" );
			File.WriteAllText( Path.Combine( directory, "Materials", "Blue.HIGHMATERIAL" ), "blue" );
			File.WriteAllText( Path.Combine( directory, "Materials", "notes.txt" ), "" );
			VirtualFileSystem.ResourceDirectoryPath = directory;
		}

		public void Dispose()
		{
			VirtualFileSystem.ResourceDirectoryPath = null;
			Directory.Delete( directory, true );
		}

		[Fact]
		public void VirtualPathsResolveIgnoringCaseAndSeparator()
		{
			string real = Path.Combine( directory, "Materials", "Common", "Red.highMaterial" );
			Assert.Equal( real, VirtualFileSystem.GetRealPathByVirtual( "materials\\common\\red.highmaterial" ) );
			Assert.Equal( real, VirtualFileSystem.GetRealPathByVirtual( "Materials/Common/Red.highMaterial" ) );
			using( var reader = new StreamReader( VirtualFile.Open( "MATERIALS\\COMMON\\RED.HIGHMATERIAL" ) ) )
				Assert.Equal( "red", reader.ReadToEnd() );
			Assert.False( VirtualFile.Exists( "materials\\red.highmaterial" ) );

			//a path that does not exist yet keeps the names that are missing as written
			Assert.Equal( Path.Combine( directory, "Materials", "New", "Mesh.mesh" ),
				VirtualFileSystem.GetRealPathByVirtual( "materials\\New\\Mesh.mesh" ) );

			Assert.Equal( "Materials\\Common\\Red.highMaterial", VirtualFileSystem.GetVirtualPathByReal( real ) );
			string outside = Path.Combine( Path.GetTempPath(), "elsewhere.txt" );
			Assert.Equal( outside, VirtualFileSystem.GetVirtualPathByReal( outside ) );
			Assert.Equal( outside, VirtualFileSystem.GetRealPathByVirtual( outside ) );
		}

		[Fact]
		public void DirectoryFilesMatchPatternIgnoringCase()
		{
			string[] files = VirtualDirectory.GetFiles( "materials", "*.highmaterial", SearchOption.AllDirectories );
			Array.Sort( files );
			Assert.Equal( new[] { "Materials\\Blue.HIGHMATERIAL", "Materials\\Common\\Red.highMaterial" }, files );
			Assert.Single( VirtualDirectory.GetFiles( "Materials", "*.highMaterial", SearchOption.TopDirectoryOnly ) );
		}
	}
}
