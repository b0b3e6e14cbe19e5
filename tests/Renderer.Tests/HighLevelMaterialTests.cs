/*
 * Checks the renderer's high-level materials against a temporary data folder. The constructor
 * writes a renderer config naming Renderer.dll as the assembly of high-level material classes and
 * copies in the stencil shadows shader, all before any test calls Start. The tests then create,
 * clone, save, reload and dispose materials, and check the failures on bad files, unknown
 * templates and taken names. Restart shuts the world down and starts it again, so the start loads
 * files written to Materials and the manager instances have to be fetched again. The "Renderer"
 * collection keeps xUnit from running these tests in parallel with the other renderer tests.
 */
using System;
using System.IO;
using System.Linq;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//high-level materials: the templates the renderer's configuration names, materials made from them,
	//saved to .highMaterial files and loaded back
	[Collection( "Renderer" )]
	public class HighLevelMaterialTests : IDisposable
	{
		/// <summary>
		/// xUnit makes a new instance for each test, so each test gets its own folder, which
		/// Dispose hands back to dataFolder.Dispose.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( HighLevelMaterialTests ), Path.Combine( "Materials", "Common" ) );

		public HighLevelMaterialTests()
		{
			// Written in the constructor, so the config is in place before StartRenderer reads it.
			dataFolder.WriteRendererConfig( "Renderer.dll", "highLevelMaterialClassAssemblies" );
			//the shader the stencil shadows material builds its programs from
			dataFolder.CopyExampleData( Path.Combine( "Materials", "Common", "StencilShadows.cg_hlsl" ) );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		void Start()
		{
			// StartRenderer returns false on a failed start, as the syntax error test shows, so a
			// test stops here instead of meeting a null instance later.
			Assert.True( dataFolder.StartRenderer() );
		}

		void Restart()
		{
			// The running world is shut down before the second start, and callers read
			// HighLevelMaterialManager.Instance again afterwards.
			RendererWorld.Shutdown();
			Start();
		}

		string RealPath( string name )
		{
			// Manager calls take folder-relative names such as "Materials\\Shadow.highMaterial",
			// while File and SaveMaterial need the real path: RealPath("Shadow.highMaterial")
			// gives <folder>/Materials/Shadow.highMaterial.
			return Path.Combine( dataFolder.path, "Materials", name );
		}

		//the messages the engine logs while the action runs
		static string CaptureLog( Action action )
		{
			// Lines are joined with "\n" so that Assert.Contains can look for one message anywhere
			// in the log.
			return string.Join( "\n", LogCapture.Lines( action ) );
		}

		/// <summary>
		/// Passes only if the base material was built with exactly one technique of one pass, whose
		/// programs use the main_vp and main_fp entry points of the stencil shadows shader.
		/// </summary>
		static void AssertShadowProgramsBuilt( HighLevelMaterial material )
		{
			Assert.True( material.IsBaseMaterialInitialized() );
			// Assert.Single fails unless there is exactly one element and returns that element, so
			// this checks both counts and yields the pass.
			Pass pass = Assert.Single( Assert.Single( material.BaseMaterial.Techniques ).Passes );
			GpuProgram vertex = GpuProgramManager.Instance.GetByName( pass.VertexProgramName );
			GpuProgram fragment = GpuProgramManager.Instance.GetByName( pass.FragmentProgramName );
			Assert.Equal( "main_vp", vertex.EntryPoint );
			Assert.Equal( "main_fp", fragment.EntryPoint );
			Assert.True( pass.VertexProgramParameters.IsConstantDefined( "lightPositionObjectSpace" ) );
		}

		[Fact]
		public void MaterialFromATemplateIsSavedAndLoadedBackInAFreshStart()
		{
			Start();
			HighLevelMaterialManager manager = HighLevelMaterialManager.Instance;
			// Sorted so the check does not depend on the order in which the manager lists its
			// templates.
			Assert.Equal( new[] { "_GuiRendererMaterial", "_StencilShadowsMaterial" },
				manager.Templates.Select( t => t.Name ).OrderBy( n => n ).ToArray() );
			HighLevelMaterialTemplate template = manager.GetTemplateByName( "_StencilShadowsMaterial" );
			Assert.Equal( typeof( _StencilShadowsMaterial ), template.ClassType );

			// The cast holds because the template's ClassType is _StencilShadowsMaterial, as
			// asserted above. The properties are set before PostCreate, which builds the base
			// material from them.
			_StencilShadowsMaterial material = (_StencilShadowsMaterial)manager.CreateMaterial( "Test/Shadow", template );
			material.DataSource = "Shadow.source";
			material.LightType = RenderLightType.Point;
			Assert.True( material.PostCreate() );
			AssertShadowProgramsBuilt( material );
			// The base material is registered in MaterialManager under the high-level material's
			// name.
			Assert.Same( material.BaseMaterial, MaterialManager.Instance.GetByName( "Test/Shadow" ) );

			//a clone is of the same template and light type, with a base material of its own
			_StencilShadowsMaterial clone = (_StencilShadowsMaterial)manager.Clone( material, "Test/Shadow2" );
			Assert.Equal( RenderLightType.Point, clone.LightType );
			Assert.Same( template, clone.Template );
			Assert.True( clone.PostCreate() );
			AssertShadowProgramsBuilt( clone );
			Assert.NotSame( material.BaseMaterial, clone.BaseMaterial );

			// SaveMaterial takes the real path, while ReadMaterialNameFromFile takes the
			// folder-relative one and reads the name back from the saved file.
			Assert.True( manager.SaveMaterial( material, RealPath( "Shadow.highMaterial" ) ) );
			Assert.Equal( "Test/Shadow", manager.ReadMaterialNameFromFile( "Materials\\Shadow.highMaterial" ) );

			//the next start loads it from the data folder
			Restart();
			manager = HighLevelMaterialManager.Instance;
			// Only the saved material comes back, so the clone, which was never saved, is not in
			// the list after the restart.
			HighLevelMaterial loaded = Assert.Single( manager.Materials );
			Assert.Equal( "Test/Shadow", loaded.Name );
			Assert.Same( manager.GetTemplateByName( "_StencilShadowsMaterial" ), loaded.Template );
			Assert.Equal( "Shadow.source", loaded.DataSource );
			Assert.Equal( "Materials\\Shadow.highMaterial", loaded.FileName );
			// The base material records the file of the high-level material that owns it, in the
			// same folder-relative form as FileName.
			Assert.Equal( "Materials\\Shadow.highMaterial", loaded.BaseMaterial._OwnerHighLevelMaterialFileName );
			AssertShadowProgramsBuilt( loaded );

			//disposed, it leaves both managers
			loaded.Dispose();
			// After Dispose, neither manager finds the name.
			Assert.Null( manager.GetMaterialByName( "Test/Shadow" ) );
			Assert.Null( MaterialManager.Instance.GetByName( "Test/Shadow" ) );
		}
		[Fact]
		public void StencilShadowTechniqueMakesAShadowMaterialForEachLightType()
		{
			Start();
			// Once the stencil technique is set, the system shadow materials are looked up by
			// light type. For Point the name is "__(system)StencilShadows_PointLight".
			SceneManager.Instance.ShadowTechnique = ShadowTechniques.Stencil;

			foreach( RenderLightType lightType in new[] { RenderLightType.Point, RenderLightType.Directional, RenderLightType.Spot } )
			{
				_StencilShadowsMaterial material = (_StencilShadowsMaterial)HighLevelMaterialManager.Instance.GetMaterialByName(
					string.Format( "__(system)StencilShadows_{0}Light", lightType ) );
				Assert.Equal( lightType, material.LightType );
				AssertShadowProgramsBuilt( material );
				Pass pass = material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
				// Each light type selects its program through a define with a leading space. For
				// Spot the expected string is " -DLIGHTTYPE_SPOT".
				Assert.Equal( " -DLIGHTTYPE_" + lightType.ToString().ToUpper(),
					GpuProgramManager.Instance.GetByName( pass.VertexProgramName ).PreprocessorDefines );
			}
		}

		//the GUI material of a screen renderer and of a renderer in the scene, as GuiRenderer makes them
		[Fact]
		public void FogModeChangeRebuildsTheGuiMaterialsThatCheckDepth()
		{
			// Both programs declare fogParams, so the fog rebuild below finds that constant in the
			// fragment parameters.
			File.WriteAllText( Path.Combine( dataFolder.path, "Gui.cg_hlsl" ),
				"void main_vp( uniform float4x4 worldViewProjMatrix, uniform float4 fogParams ) { }\n" +
				"float4 main_fp( uniform float4 fogParams ) : COLOR { return 0; }\n" );
			Start();
			HighLevelMaterialManager manager = HighLevelMaterialManager.Instance;
			_GuiRendererMaterial[] materials = new _GuiRendererMaterial[ 2 ];
			for( int n = 0; n < 2; n++ )
			{
				// GetUniqueMaterialName adds a counter, giving "__GuiRenderer0" first and then
				// "__GuiRenderer1", because the first material already holds its name when the
				// second is named.
				materials[ n ] = (_GuiRendererMaterial)manager.CreateMaterial( manager.GetUniqueMaterialName( "__GuiRenderer" ),
					"_GuiRendererMaterial" );
				// A first argument of true gives the screen material (no depth check), and false
				// gives the scene one. The assertions below expect the scene pass to end up with
				// two texture unit states.
				materials[ n ].Configure( n == 0, "Gui.cg_hlsl", 2 );
				Assert.True( materials[ n ].PostCreate() );
			}
			Assert.Equal( new[] { "__GuiRenderer0", "__GuiRenderer1" }, materials.Select( m => m.Name ).ToArray() );
			Pass screenPass = materials[ 0 ].BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
			Pass scenePass = materials[ 1 ].BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
			Assert.False( screenPass.DepthCheck );
			Assert.True( scenePass.DepthCheck );
			Assert.False( scenePass.DepthWrite );
			Assert.Equal( 2, scenePass.TextureUnitStates.Length );
			// Without fog, the scene material's vertex program has no defines at all.
			Assert.Equal( "", GpuProgramManager.Instance.GetByName( scenePass.VertexProgramName ).PreprocessorDefines );
			string screenProgram = screenPass.VertexProgramName;

			//linear fog: the scene's material gets programs with fog, the screen's keeps its own
			SceneManager.Instance._SetFog( FogMode.Linear, new ColorValue( 1, 1, 1 ), 0, 10, 100 );
			// The pass is fetched again after the fog change, while the screen material must keep
			// the very same pass object and vertex program.
			scenePass = materials[ 1 ].BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
			Assert.Equal( " -DFOG_ENABLED -DFOG_LINEAR",
				GpuProgramManager.Instance.GetByName( scenePass.VertexProgramName ).PreprocessorDefines );
			Assert.True( scenePass.FragmentProgramParameters.IsConstantDefined( "fogParams" ) );
			Assert.Same( screenPass, materials[ 0 ].BaseMaterial.Techniques[ 0 ].Passes[ 0 ] );
			Assert.Equal( screenProgram, screenPass.VertexProgramName );
		}

		[Fact]
		public void FileWithAnUnknownTemplateGivesNoMaterial()
		{
			Start();
			// The block parses, but its template name matches no template the manager knows.
			File.WriteAllText( RealPath( "Unknown.highMaterial" ), "highLevelMaterial Test/Unknown\n{\n\ttemplate = NoSuchTemplate\n}\n" );
			HighLevelMaterial material = null;
			string log = CaptureLog( () => material = HighLevelMaterialManager.Instance.LoadMaterial( "Materials\\Unknown.highMaterial" ) );
			Assert.Null( material );
			Assert.Contains( "Material template \"NoSuchTemplate\" is not exists (Materials\\Unknown.highMaterial)", log );
			Assert.Null( MaterialManager.Instance.GetByName( "Test/Unknown" ) );

			// Creating by an unknown template name also returns null, and nothing is added to the
			// manager.
			Assert.Null( HighLevelMaterialManager.Instance.CreateMaterial( "Test/Unknown", "NoSuchTemplate" ) );
			Assert.Empty( HighLevelMaterialManager.Instance.Materials );
		}

		[Fact]
		public void FileWithASyntaxErrorGivesItsErrorAndNoMaterial()
		{
			Start();
			// The closing brace is missing, so parsing fails.
			File.WriteAllText( RealPath( "Broken.highMaterial" ), "highLevelMaterial Test/Broken\n{\n\ttemplate = _StencilShadowsMaterial\n" );
			HighLevelMaterial material = null;
			string log = CaptureLog( () => material = HighLevelMaterialManager.Instance.LoadMaterial( "Materials\\Broken.highMaterial" ) );
			Assert.Null( material );
			Assert.Contains( "Parsing file \"Materials\\Broken.highMaterial\" failed", log );
			Assert.Null( MaterialManager.Instance.GetByName( "Test/Broken" ) );
			Assert.Empty( HighLevelMaterialManager.Instance.Materials );
			// For a file it cannot parse, ReadMaterialNameFromFile returns an empty string, not
			// null.
			Assert.Equal( "", HighLevelMaterialManager.Instance.ReadMaterialNameFromFile( "Materials\\Broken.highMaterial" ) );

			//a file of two materials, or of another kind of block, is not a material file either
			File.WriteAllText( RealPath( "Broken.highMaterial" ), "highLevelMaterial A\n{\n}\nhighLevelMaterial B\n{\n}\n" );
			Assert.Null( HighLevelMaterialManager.Instance.LoadMaterial( "Materials\\Broken.highMaterial" ) );
			File.WriteAllText( RealPath( "Broken.highMaterial" ), "material A\n{\n}\n" );
			Assert.Null( HighLevelMaterialManager.Instance.LoadMaterial( "Materials\\Broken.highMaterial" ) );
			Assert.Empty( HighLevelMaterialManager.Instance.Materials );

			//a bad material file in the data folder fails the start
			RendererWorld.Shutdown();
			// Broken.highMaterial is still in Materials, holding the plain "material A" block, so
			// the start fails and leaves no world instance.
			Assert.False( dataFolder.StartRenderer() );
			Assert.Null( RendererWorld.Instance );
		}

		[Fact]
		public void NameAlreadyTakenGivesNoMaterial()
		{
			Start();
			HighLevelMaterialManager manager = HighLevelMaterialManager.Instance;
			HighLevelMaterial first = manager.CreateMaterial( "Test/Taken", "_StencilShadowsMaterial" );
			// The result of PostCreate is not checked here; only the saved file and the taken name
			// matter.
			first.PostCreate();
			Assert.True( manager.SaveMaterial( first, RealPath( "Taken.highMaterial" ) ) );
			// A plain material whose name the high-level manager must also treat as taken.
			MaterialManager.Instance.Create( "Test/Plain" );

			HighLevelMaterial material = null;
			// Loading the saved file collides with first, which still holds "Test/Taken".
			string log = CaptureLog( () => material = manager.LoadMaterial( "Materials\\Taken.highMaterial" ) );
			Assert.Null( material );
			Assert.Contains( "Found two materials with the same name", log );
			Assert.Contains( "\"Materials\\Taken.highMaterial\"", log );

			//taken by a high-level material or by a plain one
			Assert.Null( manager.CreateMaterial( "Test/Taken", "_StencilShadowsMaterial" ) );
			Assert.Null( manager.CreateMaterial( "Test/Plain", "_StencilShadowsMaterial" ) );
			Assert.Null( manager.Clone( first, "Test/Plain" ) );
			Assert.Same( first, Assert.Single( manager.Materials ) );
			// With "Test/Taken" taken, a 0 is appended to the name.
			Assert.Equal( "Test/Taken0", manager.GetUniqueMaterialName( "Test/Taken" ) );
		}
	}
}
