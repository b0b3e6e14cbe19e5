/*
 * Tests map virtual paths to real files under a DataFolder whose Materials tree holds files with
 * mixed casing. Each test instance writes its own files and disposes the folder afterwards. The
 * collection turns off parallel runs because the resource directory setting is global.
 */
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
		/// <summary>
		/// The constructor writes into Materials and Materials\Common, so both folders must exist
		/// once this is built.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( VirtualFileSystemTests ), Path.Combine( "Materials", "Common" ) );

		public VirtualFileSystemTests()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Common", "Red.highMaterial" ), "red" );
			// The upper-case extension and the txt file give the pattern search something to match
			// and something to skip.
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Blue.HIGHMATERIAL" ), "blue" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "notes.txt" ), "" );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		[Fact]
		public void VirtualPathsResolveIgnoringCaseAndSeparator()
		{
			string real = Path.Combine( dataFolder.path, "Materials", "Common", "Red.highMaterial" );
			Assert.Equal( real, VirtualFileSystem.GetRealPathByVirtual( "materials\\common\\red.highmaterial" ) );
			Assert.Equal( real, VirtualFileSystem.GetRealPathByVirtual( "Materials/Common/Red.highMaterial" ) );
			using( var reader = new StreamReader( VirtualFile.Open( "MATERIALS\\COMMON\\RED.HIGHMATERIAL" ) ) )
				Assert.Equal( "red", reader.ReadToEnd() );
			// Red.highMaterial exists only under Common, so the shorter path is not found.
			Assert.False( VirtualFile.Exists( "materials\\red.highmaterial" ) );

			//a path that does not exist yet keeps the names that are missing as written
			Assert.Equal( Path.Combine( dataFolder.path, "Materials", "New", "Mesh.mesh" ),
				VirtualFileSystem.GetRealPathByVirtual( "materials\\New\\Mesh.mesh" ) );

			// Reverse mapping gives the on-disk casing with backslashes, and a path outside the
			// folder comes back unchanged in both directions.
			Assert.Equal( "Materials\\Common\\Red.highMaterial", VirtualFileSystem.GetVirtualPathByReal( real ) );
			string outside = Path.Combine( Path.GetTempPath(), "elsewhere.txt" );
			Assert.Equal( outside, VirtualFileSystem.GetVirtualPathByReal( outside ) );
			Assert.Equal( outside, VirtualFileSystem.GetRealPathByVirtual( outside ) );
		}

		[Fact]
		public void DirectoryFilesMatchPatternIgnoringCase()
		{
			// Results are sorted before comparing, so enumeration order does not matter.
			string[] files = VirtualDirectory.GetFiles( "materials", "*.highmaterial", SearchOption.AllDirectories );
			Array.Sort( files );
			Assert.Equal( new[] { "Materials\\Blue.HIGHMATERIAL", "Materials\\Common\\Red.highMaterial" }, files );
			// TopDirectoryOnly leaves out the nested Red file.
			Assert.Single( VirtualDirectory.GetFiles( "Materials", "*.highMaterial", SearchOption.TopDirectoryOnly ) );
		}
	}
}
