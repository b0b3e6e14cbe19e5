/*
 * Tests model import from a source file to the engine files it generates. BoxModelImportLoader
 * reads a small ".box" text file into a ModelImportSceneSource, and PaintMaterial reads the
 * material files the import writes. The test constructor registers this assembly for both, writes
 * Crate.box and a Crate.modelImport configuration, starts the renderer and saves a PNG texture.
 * Each test loads the configuration, loads the scene through the loader found by its extension,
 * and checks GenerateFiles, IsValid or GetOutputVirtualFileNames: which files appear, what they
 * hold, and when existing files are kept or made again.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Renderer.ModelImporting;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	//The model loader of a host: a ".box" file holds the size of a quad; the scene has the quad as a
	//mesh "Quad" with a textured material "Paint" and a bone "Root" that lifts it by 2 in frames 0 to 10. MeshManager finds it in the assemblies that Definitions/Renderer.config names.
	[ModelImportLoaderExtensions( new string[] { "box" } )]
	public class BoxModelImportLoader : ModelImportLoader
	{
		// Returns null when the text block cannot be read, leaving LoadFromVirtualFile's error in
		// errorString; after a successful read LoadSource expects that error to be null.
		public override ModelImportSceneSource Load( string virtualFileName, out string errorString )
		{
			TextBlock block = TextBlockUtils.LoadFromVirtualFile( virtualFileName, out errorString );
			if( block == null )
				return null;
			// Parsed with the invariant culture, so a value such as "1.5" reads the same under any
			// system locale.
			float size = float.Parse( block.GetAttribute( "size" ), CultureInfo.InvariantCulture );

			ModelImportSceneSource scene = new ModelImportSceneSource();

			// This parameter block becomes the generated .highMaterial: template selects
			// PaintMaterial, and diffuseMap is later read back as Models/Paint.dds, the generated
			// texture.
			ModelImportSceneSource.MaterialSource material = new ModelImportSceneSource.MaterialSource( "Paint" );
			material.MaterialParametersBlock = new TextBlock();
			material.MaterialParametersBlock.SetAttribute( "template", "PaintMaterial" );
			material.MaterialParametersBlock.SetAttribute( "diffuseMap", "<BASE_MAP>Paint.png" );
			scene.AddMaterial( material );

			// A root bone with no parent, at the origin with unit scale; its two keys move it from
			// (0, 0, 0) at frame 0 to (0, 0, 2) at frame 10.
			ModelImportSceneSource.BoneSource bone = new ModelImportSceneSource.BoneSource( "Root", null, Vec3.Zero,
				Quat.Identity, new Vec3( 1, 1, 1 ) );
			bone.AddPositionKey( 0, Vec3.Zero );
			bone.AddPositionKey( 10, new Vec3( 0, 0, 2 ) );
			scene.AddBone( bone );
			scene.HasAnimations = true;

			ModelImportSceneSource.MeshSource.Vertex[] vertices = new ModelImportSceneSource.MeshSource.Vertex[ 4 ];
			for( int n = 0; n < 4; n++ )
			{
				// n % 2 and n / 2 lay out (0, 0), (1, 0), (0, 1), (1, 1), scaled by size, with
				// matching texture coordinates; the indices 0, 1, 2 and 2, 1, 3 split the quad
				// into two triangles.
				vertices[ n ].position = new Vec3( n % 2, n / 2, 0 ) * size;
				vertices[ n ].normal = new Vec3( 0, 0, 1 );
				vertices[ n ].texCoord0 = new Vec2( n % 2, n / 2 );
			}
			scene.AddMesh( new ModelImportSceneSource.MeshSource( "Quad", vertices, 1, false, false,
				new int[] { 0, 1, 2, 2, 1, 3 }, material, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ), null ) );
			return scene;
		}

		public override bool IsSupportedExportToFormat( string extension )
		{
			// This loader only imports, so both export hooks report no support.
			return false;
		}

		public override bool Save( Mesh mesh, string realFileName )
		{
			return false;
		}
	}

	//The high-level material template of the generated material files.
	public class PaintMaterial : HighLevelMaterial
	{
		public string diffuseMap = "";

		/// <summary>
		/// Lets the base class read the block first and stops if that fails; only then does it take
		/// diffuseMap.
		/// </summary>
		protected internal override bool OnLoad( TextBlock block )
		{
			if( !base.OnLoad( block ) )
				return false;
			diffuseMap = block.GetAttribute( "diffuseMap" );
			return true;
		}
	}

	//Model import configurations: the files they generate from a loaded model through meshes,
	//skeletons, high-level materials and DDS textures.
	[Collection( "Renderer" )]
	public class ModelImportTests : IDisposable
	{
		/// <summary>
		/// The second argument gives the Models subfolder that the constructor writes the source,
		/// configuration and texture into.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( ModelImportTests ), "Models" );

		/// <summary>
		/// Imports the scene's Quad as the mesh Crate with a skeleton and the animation Lift over
		/// frames 0 to 10, with textures made as DXT1 DDS; the files come out as Crate.mesh,
		/// Crate.skeleton, Paint.highMaterial and Paint.dds in Models.
		/// </summary>
		const string configurationText =
			"sourceFile = Models/Crate.box\n" +
			"generateTextures = True\n" +
			"baseMapFormat = DDS_DXT1\n" +
			"objects\n" +
			"{\n" +
			"	mesh\n" +
			"	{\n" +
			"		name = Crate\n" +
			"		createSkeleton = True\n" +
			"		sources { item { name = Quad } }\n" +
			"		animations { item { name = Lift\n frameBegin = 0\n frameEnd = 10 } }\n" +
			"	}\n" +
			"}\n";

		public ModelImportTests()
		{
			// Lists this test assembly, which holds BoxModelImportLoader and PaintMaterial, under
			// both config keys before the renderer starts.
			dataFolder.WriteRendererConfig( Path.GetFileName( typeof( ModelImportTests ).Assembly.Location ),
				"modelImportLoaderClassAssemblies", "highLevelMaterialClassAssemblies" );
			// The source is a quad of size 1; the last test rewrites it to 3 to show the mesh
			// being made again.
			File.WriteAllText( Path.Combine( dataFolder.path, "Models", "Crate.box" ), "size = 1\n" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Models", "Crate.modelImport" ), configurationText );
			Assert.True( dataFolder.StartRenderer() );
			// Gives the render window a viewport with a camera for the RenderFrame call in the
			// first test.
			RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) );

			//the texture of the model: 4x4 of red
			byte[] pixels = new byte[ 4 * 4 * 3 ];
			for( int n = 0; n < 16; n++ )
				pixels[ n * 3 + 2 ] = 255;
			string error;
			Assert.True( ImageManager.Save( Path.Combine( dataFolder.path, "Models", "Paint.png" ), pixels, new Vec2i( 4, 4 ), 1,
				PixelFormat.R8G8B8, 1, 0, out error ) );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		/// <summary>
		/// Maps a name relative to the data folder to its real path; expected RealPath values are
		/// built with it.
		/// </summary>
		string Real( string virtualFileName )
		{
			return Path.Combine( dataFolder.path, virtualFileName );
		}

		static void AssertNear( Vec3 expected, Vec3 actual )
		{
			Assert.True( expected.Equals( actual, 0.0001f ), string.Format( "expected {0}, got {1}", expected, actual ) );
		}

		static ModelImportSceneSource LoadSource( ModelImportConfiguration configuration )
		{
			// Path.GetExtension keeps the dot, so ".box" is passed here.
			ModelImportLoader loader = MeshManager.Instance.GetModeImportLoaderByExtension(
				Path.GetExtension( configuration.SourceFile ) );
			string error;
			ModelImportSceneSource source = loader.Load( configuration.SourceFile, out error );
			// A successful load leaves the error null.
			Assert.Null( error );
			return source;
		}

		[Fact]
		public void AConfigurationGeneratesTheMeshSkeletonMaterialAndTextureOfAModel()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true );
			// Loading the same configuration again returns the instance already held.
			Assert.Same( configuration, ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true ) );
			// The config names only this assembly, so its single loader is BoxModelImportLoader.
			Assert.IsType<BoxModelImportLoader>( MeshManager.Instance.ModelImportLoaders.Single() );
			ModelImportSceneSource source = LoadSource( configuration );

			List<ModelImportConfiguration.CreatedFileItem> createdFiles = new List<ModelImportConfiguration.CreatedFileItem>();
			Assert.True( configuration.GenerateFiles( source, true, createdFiles ) );
			// GenerateFiles reports the skeleton first, then the mesh, material and texture;
			// GetOutputVirtualFileNames lists the mesh before the skeleton.
			Assert.Equal( new[] { "Models/Crate.skeleton", "Models/Crate.mesh", "Models/Paint.highMaterial", "Models/Paint.dds" }
				.Select( Real ), createdFiles.Select( f => f.RealPath ) );
			// Changed is false for a file that did not exist before.
			Assert.All( createdFiles, f => Assert.False( f.Changed ) );

			//the mesh: the quad on the skeleton, with the material and the data source
			Mesh mesh = MeshManager.Instance.Load( "Models/Crate.mesh" );
			// DataSource names the configuration the mesh came from; the last test checks it again
			// after the mesh is made again.
			Assert.Equal( "Models/Crate.modelImport", mesh.DataSource );
			Assert.Equal( "Models/Crate.skeleton", mesh.SkeletonName );
			SubMesh subMesh = mesh.SubMeshes.Single();
			Assert.Equal( "Paint", subMesh.MaterialName );
			Vec3[] positions;
			int[] indices;
			mesh.GetSomeGeometry( out positions, out indices );
			Assert.Equal( new[] { new Vec3( 0, 0, 0 ), new Vec3( 1, 0, 0 ), new Vec3( 0, 1, 0 ), new Vec3( 1, 1, 0 ) }, positions );
			Assert.Equal( new[] { 0, 1, 2, 2, 1, 3 }, indices );
			// Every vertex is bound only to bone 0.
			Assert.All( subMesh.GetBoneAssignments(), a => Assert.Equal( 0, a.Single().BoneIndex ) );
			//the bounds take in the quad as the animation lifts it, sampled 40 times up to its end
			Assert.Equal( new Vec3( 0, 0, 0 ), mesh.Bounds.Minimum );
			// 1.95 is 39 / 40 of the lift of 2.
			AssertNear( new Vec3( 1, 1, 1.95f ), mesh.Bounds.Maximum );

			//the skeleton: the bone and the animation of frames 0 to 10 at 25 frames a second, lifting it by 2, halfway at 0.2
			Skeleton skeleton = SkeletonManager.Instance.Load( "Models/Crate.skeleton" );
			Assert.Equal( "Root", skeleton.Bones.Single().Name );
			// Ten frames at 25 a second: 10 / 25 = 0.4 seconds.
			Assert.Equal( 0.4f, skeleton.GetAnimation( "Lift" ).Length, 4 );
			MeshObject meshObject = SceneManager.Instance.CreateMeshObject( "Models/Crate.mesh" );
			new SceneNode().Attach( meshObject );
			MeshObject.AnimationState state = meshObject.GetAnimationState( "Lift" );
			state.Enable = true;
			state.TimePosition = 0.2f;
			Assert.True( RendererWorld.Instance.RenderFrame() );
			// At 0.2, half of 0.4, the bone is halfway up its lift of 2, so z = 1, read after a
			// rendered frame with the state enabled.
			AssertNear( new Vec3( 0, 0, 1 ), meshObject.Skeleton.GetBone( "Root" ).GetDerivedPosition() );

			//the material names its source and the generated texture
			Assert.Equal( "Models/Crate.modelImport",
				HighLevelMaterialManager.Instance.ReadMaterialDataSourceFromFile( "Models/Paint.highMaterial" ) );
			// LoadMaterial creates the PaintMaterial template named in the file, whose OnLoad
			// reads diffuseMap.
			PaintMaterial material = (PaintMaterial)HighLevelMaterialManager.Instance.LoadMaterial( "Models/Paint.highMaterial" );
			Assert.Equal( "Models/Paint.dds", material.diffuseMap );

			//the texture: the PNG as DXT1 with mipmaps, still red (a first 5:6:5 end colour of red)
			Assert.Equal( 0xF800, BitConverter.ToUInt16( File.ReadAllBytes( Real( "Models/Paint.dds" ) ), 128 ) );
			Texture texture = TextureManager.Instance.Load( "Models/Paint.dds" );
			Assert.Equal( new Vec2i( 4, 4 ), texture.Size );
			Assert.True( PixelFormatUtils.IsCompressed( texture.Format ) );
			Assert.Equal( 2, texture.MipmapCount );

			//generating again tells which files were there before
			createdFiles.Clear();
			Assert.True( configuration.GenerateFiles( source, true, createdFiles ) );
			Assert.All( createdFiles, f => Assert.True( f.Changed ) );
		}

		static List<ModelImportConfiguration.CreatedFileItem> Generate( ModelImportConfiguration configuration,
			ModelImportSceneSource source, bool overwrite )
		{
			List<ModelImportConfiguration.CreatedFileItem> createdFiles = new List<ModelImportConfiguration.CreatedFileItem>();
			// Asserts that generation succeeded and returns the files it reported.
			Assert.True( configuration.GenerateFiles( source, overwrite, createdFiles ) );
			return createdFiles;
		}

		[Fact]
		public void AnInvalidConfigurationGeneratesNothing()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", false );
			ModelImportSceneSource source = LoadSource( configuration );
			ModelImportConfiguration.ImportMesh mesh = (ModelImportConfiguration.ImportMesh)configuration.Objects.Single();
			List<ModelImportConfiguration.CreatedFileItem> createdFiles = new List<ModelImportConfiguration.CreatedFileItem>();
			string error;
			// Always generates from the original source into the one createdFiles list, which must
			// still be empty at the end.
			Func<bool> generate = () => configuration.GenerateFiles( source, true, createdFiles );

			//a source the scene does not have
			mesh.AddSource( "Lid" );
			// IsValid gives the reason in error; with "Lid" added, the reason is the missing
			// source.
			Assert.False( configuration.IsValid( source, out error ) );
			Assert.Equal( "Source \"Lid\" is not available.", error );
			Assert.False( generate() );

			//a mesh with no sources
			foreach( ModelImportConfiguration.ImportMesh.Source item in mesh.Sources.ToArray() )
				mesh.RemoveSource( item );
			Assert.False( configuration.IsValid( source, out error ) );
			Assert.Equal( "Mesh \"Crate\" has no sources.", error );

			//a skeleton of a scene without bones
			mesh.AddSource( "Quad" );
			Assert.True( configuration.IsValid( source, out error ) );
			ModelImportSceneSource boneless = new ModelImportSceneSource();
			boneless.AddMesh( source.Meshes.Single() );
			// The configuration asks for a skeleton, and a scene with only the Quad mesh has no
			// bones to build one from.
			Assert.False( configuration.IsValid( boneless, out error ) );
			Assert.False( configuration.GenerateFiles( boneless, true, createdFiles ) );

			//no objects
			configuration.RemoveAllObjects();
			Assert.False( configuration.IsValid( source, out error ) );
			Assert.False( generate() );

			//an output directory that is not there
			configuration.CreateMeshObject().Name = "Crate";
			( (ModelImportConfiguration.ImportMesh)configuration.Objects.Single() ).AddSource( "Quad" );
			// This passes IsValid, but generating into the missing Meshes folder fails.
			configuration.OverrideMeshDirectory = "Meshes";
			Assert.True( configuration.IsValid( source, out error ) );
			Assert.False( generate() );

			Assert.Empty( createdFiles );
			// None of the failed runs left a file in Models; only the three inputs are there.
			Assert.Equal( new[] { "Crate.box", "Crate.modelImport", "Paint.png" },
				Directory.GetFiles( Real( "Models" ) ).Select( Path.GetFileName ).OrderBy( f => f ) );

			//a configuration file that is not there
			Assert.Null( ModelImportConfigurationManager.Instance.Load( "Models/Barrel.modelImport", true ) );
		}

		[Fact]
		public void WithoutOverwritingFilesMadeByHandAreKeptAndGeneratedOnesMadeAgain()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true );
			ModelImportSceneSource source = LoadSource( configuration );

			//a mesh and a material made by hand where the configuration puts its own
			Mesh handMesh = MeshManager.Instance.CreateManual( "Hand" );
			handMesh.CreateSubMesh().MaterialName = "Paint";
			handMesh.SetBoundsAndRadius( new Bounds( -1, -1, -1, 1, 1, 1 ), 2 );
			Assert.True( handMesh.Save( Real( "Models/Crate.mesh" ) ) );
			handMesh.Dispose();
			string handMaterial = "highLevelMaterial Paint\n{\n\ttemplate = PaintMaterial\n\tdiffuseMap = Hand.png\n}\n";
			File.WriteAllText( Real( "Models/Paint.highMaterial" ), handMaterial );
			byte[] handMeshFile = File.ReadAllBytes( Real( "Models/Crate.mesh" ) );

			// Without overwriting, the existing files stop the whole run: nothing is reported, the
			// mesh bytes are unchanged, and even the texture, which did not exist, is not written.
			Assert.Empty( Generate( configuration, source, false ) );
			Assert.Equal( handMeshFile, File.ReadAllBytes( Real( "Models/Crate.mesh" ) ) );
			Assert.False( File.Exists( Real( "Models/Paint.dds" ) ) );

			//overwriting replaces them; then the generated mesh is made again, the material made by hand is kept
			Assert.Equal( 4, Generate( configuration, source, true ).Count );
			File.WriteAllText( Real( "Models/Paint.highMaterial" ), handMaterial );
			// Crate.skeleton and Crate.mesh now come from this configuration and are made again
			// without overwriting, while the material rewritten by hand is kept.
			Assert.Equal( new[] { "Models/Crate.skeleton", "Models/Crate.mesh" }.Select( Real ),
				Generate( configuration, source, false ).Select( f => f.RealPath ) );
			Assert.Equal( handMaterial, File.ReadAllText( Real( "Models/Paint.highMaterial" ) ) );
		}

		[Fact]
		public void OutputNamesAreTheFilesGenerated()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true );
			ModelImportSceneSource source = LoadSource( configuration );
			// The names are listed without generating anything: the mesh before its skeleton, the
			// material named after the scene's material and the texture after its image.
			Assert.Equal( new[] { "Models/Crate.mesh", "Models/Crate.skeleton", "Models/Paint.highMaterial", "Models/Paint.dds" },
				configuration.GetOutputVirtualFileNames( source ) );

			//directories of their own, a renamed material and a texture kept in its format
			configuration.OverrideMeshDirectory = "Meshes";
			configuration.OverrideMaterialDirectory = "Materials";
			configuration.OverrideTextureDirectory = "Textures";
			configuration.RenameMaterials.Add( new ModelImportConfiguration.RenameMaterialItem { OriginalName = "Paint", NewName = "Coat" } );
			// Original keeps the texture in its source format, so Paint.png is copied byte for
			// byte instead of being made into DDS.
			configuration.BaseMapFormat = ModelImportConfiguration.MapFormats.Original;
			// The override folders are created first, since generating into a missing output
			// folder fails.
			foreach( string folder in new[] { "Meshes", "Materials", "Textures" } )
				Directory.CreateDirectory( Real( folder ) );
			List<string> names = configuration.GetOutputVirtualFileNames( source );
			// The material file takes the new name Coat, while the texture keeps Paint.
			Assert.Equal( new[] { "Meshes/Crate.mesh", "Meshes/Crate.skeleton", "Materials/Coat.highMaterial", "Textures/Paint.png" }, names );
			Assert.Equal( names.Select( Real ).OrderBy( f => f ), Generate( configuration, source, true ).Select( f => f.RealPath ).OrderBy( f => f ) );
			Assert.Equal( File.ReadAllBytes( Real( "Models/Paint.png" ) ), File.ReadAllBytes( Real( "Textures/Paint.png" ) ) );
			// The submesh of the generated mesh names the renamed material.
			Assert.Equal( "Coat", MeshManager.Instance.Load( "Meshes/Crate.mesh" ).SubMeshes.Single().MaterialName );

			//no texture files, no material files, a source with a material of its own
			configuration.GenerateTextures = false;
			// Without textures the .png drops out, leaving the mesh, skeleton and material.
			Assert.Equal( 3, configuration.GetOutputVirtualFileNames( source ).Count );
			( (ModelImportConfiguration.ImportMesh)configuration.Objects.Single() ).Sources.Single().OverrideMaterial = "Steel";
			// A source with a material of its own needs no generated material, so only the mesh
			// and skeleton are left.
			Assert.Equal( new[] { "Meshes/Crate.mesh", "Meshes/Crate.skeleton" }, configuration.GetOutputVirtualFileNames( source ) );
			configuration.GenerateMaterials = false;
			// Turning materials off changes nothing further.
			Assert.Equal( 2, configuration.GetOutputVirtualFileNames( source ).Count );
		}

		[Fact]
		public void AConfigurationSavedToTextLoadsBackTheSame()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true );
			ModelImportConfiguration.ImportMesh mesh = (ModelImportConfiguration.ImportMesh)configuration.Objects.Single();
			mesh.Sources.Single().SetTextUserValue( "surface", "wood" );
			mesh.Sources.Single().Position = new Vec3( 1, 2, 3 );
			configuration.RenameMaterials.Add( new ModelImportConfiguration.RenameMaterialItem { OriginalName = "Paint", NewName = "Coat" } );
			TextBlock saved = new TextBlock();
			// Dumping both saves to strings and comparing them checks that loading and saving
			// again neither loses nor adds anything.
			configuration.SaveToTextBlock( saved );

			File.WriteAllText( Real( "Models/Copy.modelImport" ), saved.DumpToString() );
			ModelImportConfiguration copy = ModelImportConfigurationManager.Instance.Load( "Models/Copy.modelImport", true );
			TextBlock savedAgain = new TextBlock();
			copy.SaveToTextBlock( savedAgain );
			Assert.Equal( saved.DumpToString(), savedAgain.DumpToString() );
			ModelImportConfiguration.ImportMesh.Source source = ( (ModelImportConfiguration.ImportMesh)copy.Objects.Single() ).Sources.Single();
			Assert.Equal( "wood", source.GetTextUserValue( "surface" ) );
			Assert.Equal( "Lift", ( (ModelImportConfiguration.ImportMesh)copy.Objects.Single() ).Animations.Single().Name );
			Assert.Equal( "Coat", copy.RenameMaterials.Single().NewName );
			//a source of a mesh with a skeleton keeps no transform of its own
			Assert.Equal( Vec3.Zero, source.Position );
		}

		[Fact]
		public void LoadingAMeshMadeFromASourceFileThatChangedSinceMakesItAgain()
		{
			ModelImportConfiguration configuration = ModelImportConfigurationManager.Instance.Load( "Models/Crate.modelImport", true );
			// Generates Crate.mesh from the size 1 source first.
			Generate( configuration, LoadSource( configuration ), true );

			File.WriteAllText( Real( "Models/Crate.box" ), "size = 3\n" );
			// A write time a minute ahead makes the source newer than the generated mesh, even
			// where the file system clock is coarse.
			File.SetLastWriteTime( Real( "Models/Crate.box" ), DateTime.Now.AddMinutes( 1 ) );
			Mesh mesh = MeshManager.Instance.Load( "Models/Crate.mesh" );
			// The bounds are those of the size 3 quad with the same 1.95 lift, so the mesh was
			// made again from the changed source and not read from the old file.
			AssertNear( new Vec3( 3, 3, 1.95f ), mesh.Bounds.Maximum );
			Assert.Equal( "Models/Crate.modelImport", mesh.DataSource );
		}
	}
}
