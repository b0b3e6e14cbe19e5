/*
 * Checks plain materials and GPU programs. The tests parse a material script from the data folder,
 * clone its material, read declared names from a script, compile Cg programs through the program
 * cache manager, and load compiled programs from a shader cache file. Each test writes the files
 * it needs into its own folder, either before Start or after it. Dispose removes the folder and
 * sets RendererWorld.ShaderCacheManager back to null, so a cache manager set by one test does not
 * carry into the next. script declares TintFromFile, a program built from Tint.cg, and Test/Stone,
 * whose single pass uses it. programSource serves both as the Cg source and as the bytes stored as
 * compiled data in the shader cache test.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//materials from scripts of the data folder, GPU programs and the shader cache
	[Collection( "Renderer" )]
	public class MaterialTests : IDisposable
	{
		/// <summary>
		/// The test expects scene_blend alpha_blend to become the SourceAlpha and
		/// OneMinusSourceAlpha factors, and the param_named block to define the tint constant on
		/// the pass.
		/// </summary>
		const string script =
			"fragment_program TintFromFile cg\n" +
			"{\n" +
			"\tsource Tint.cg\n" +
			"\tprofiles arbfp1\n" +
			"}\n" +
			"// a material with one pass\n" +
			"material Test/Stone\n" +
			"{\n" +
			"\ttechnique\n" +
			"\t{\n" +
			"\t\tpass\n" +
			"\t\t{\n" +
			"\t\t\tdiffuse 1 0.5 0 1\n" +
			"\t\t\tscene_blend alpha_blend\n" +
			"\t\t\tdepth_write off\n" +
			"\t\t\tfragment_program_ref TintFromFile\n" +
			"\t\t\t{\n" +
			"\t\t\t\tparam_named tint float4 1 1 1 1\n" +
			"\t\t\t}\n" +
			"\t\t\ttexture_unit\n" +
			"\t\t\t{\n" +
			"\t\t\t\ttexture stone.png\n" +
			"\t\t\t\tscroll_anim 0.5 0\n" +
			"\t\t\t}\n" +
			"\t\t}\n" +
			"\t}\n" +
			"}\n";

		/// <summary>
		/// It has a single uniform, so the named constants of any program built from it are exactly
		/// { "tint" }.
		/// </summary>
		const string programSource = "float4 main( uniform float4 tint ) : COLOR { return tint; }";

		DataFolder dataFolder = new DataFolder( nameof( MaterialTests ), "Materials" );

		public void Dispose()
		{
			dataFolder.Dispose();
			// The static cache manager is reset here because the shader cache test sets it before
			// its start.
			RendererWorld.ShaderCacheManager = null;
		}

		void Start()
		{
			Assert.True( dataFolder.StartRenderer() );
		}

		/// <summary>
		/// Touch comes last, after source, entry point and target are set, so the program is built
		/// from all three. Callers then read HasCompileError or HasLoadedFromShaderCache.
		/// </summary>
		static GpuProgram CreateProgram( string name, string source, string entryPoint )
		{
			GpuProgram program = GpuProgramManager.Instance.CreateHighLevelProgram( name, "cg", GpuProgramType.Fragment );
			program.Source = source;
			program.EntryPoint = entryPoint;
			program.Target = "arbfp1";
			program.Touch();
			return program;
		}

		[Fact]
		public void ScriptMaterialIsClonedAndGivenAProgramWithAConstant()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Tint.cg" ), programSource );
			Start();

			//a script the start did not parse
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Stone.material" ), script );
			// ParseFile accepts a forward-slash path, but the material's FileName is stored with a
			// backslash, as the next assertion shows.
			MaterialManager.Instance.ParseFile( "Materials/Stone.material" );
			Material stone = MaterialManager.Instance.GetByName( "Test/Stone" );
			Assert.Equal( "Materials\\Stone.material", stone.FileName );
			Pass pass = Assert.Single( Assert.Single( stone.Techniques ).Passes );
			Assert.Equal( new ColorValue( 1, 0.5f, 0, 1 ), pass.Diffuse );
			Assert.Equal( SceneBlendFactor.SourceAlpha, pass.SourceBlendFactor );
			Assert.Equal( SceneBlendFactor.OneMinusSourceAlpha, pass.DestBlendFactor );
			Assert.False( pass.DepthWrite );
			Assert.True( stone.IsTransparent() );
			Assert.Equal( "stone.png", Assert.Single( pass.TextureUnitStates ).TextureName );
			Assert.Equal( "TintFromFile", pass.FragmentProgramName );
			Assert.True( pass.FragmentProgramParameters.IsConstantDefined( "tint" ) );

			//the clone's pass changes, the original's does not
			Material clone = MaterialManager.Instance.Clone( stone, "Test/Stone2" );
			Pass clonePass = clone.Techniques[ 0 ].Passes[ 0 ];
			clonePass.Diffuse = new ColorValue( 0, 0, 1 );
			clonePass.TextureUnitStates[ 0 ].SetTextureName( "moss.png" );
			Assert.Equal( new ColorValue( 1, 0.5f, 0, 1 ), pass.Diffuse );
			Assert.Equal( "stone.png", pass.TextureUnitStates[ 0 ].TextureName );
			Assert.Equal( "moss.png", clone.Techniques[ 0 ].Passes[ 0 ].TextureUnitStates[ 0 ].TextureName );
			Assert.Same( clone, MaterialManager.Instance.GetByName( "Test/Stone2" ) );

			//a program with a constant, used by the clone's pass
			GpuProgram program = CreateProgram( "TintFP", programSource, "main" );
			Assert.False( program.HasCompileError() );
			// GetNamedConstantNames returns exactly the one uniform of programSource.
			Assert.Equal( new[] { "tint" }, program.DefaultParameters.GetNamedConstantNames() );
			Assert.Same( program, GpuProgramManager.Instance.GetByName( "TintFP" ) );
			clonePass.FragmentProgramName = "TintFP";
			Assert.Equal( "TintFP", clonePass.FragmentProgramName );
			Assert.True( clonePass.FragmentProgramParameters.IsConstantDefined( "tint" ) );
			clonePass.FragmentProgramParameters.SetNamedConstant( "tint", new Vec4( 1, 0, 0, 1 ) );
			// Giving the clone's pass another program leaves the original's pass on TintFromFile.
			Assert.Equal( "TintFromFile", pass.FragmentProgramName );

			MaterialManager.Instance.UnloadMaterial( "Test/Stone2" );
			Assert.False( MaterialManager.Instance.Exists( "Test/Stone2" ) );
			GpuProgramManager.Instance.UnloadProgram( "TintFP" );
			Assert.Null( GpuProgramManager.Instance.GetByName( "TintFP" ) );
		}

		[Fact]
		public void NamesAreReadFromDeclarationsOnlyNotFromCommentsOrNestedBlocks()
		{
			// This file has a commented "material Old", a fragment_program_ref nested inside a
			// pass, and a "material" line indented with tabs that inherits from First. Only
			// top-level declarations should count, and the name is read without the ": First"
			// part.
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Two.material" ),
				"// material Old\n" +
				"vertex_program TestVP cg\n{\n\tentry_point main\n}\n" +
				"material First\n{\n\ttechnique\n\t{\n\t\tpass\n\t\t{\n" +
				"\t\t\tfragment_program_ref TestFP\n\t\t\t{\n\t\t\t}\n\t\t}\n\t}\n}\n" +
				"\tmaterial\tSecond : First\n{\n}\n" );
			Start();

			Assert.Equal( new[] { "First", "Second" }, MaterialManager.Instance.ReadMaterialNamesFromFile( "Materials\\Two.material" ) );
			// TestFP is only referenced inside a pass, so only TestVP is declared as a program.
			Assert.Equal( new[] { "TestVP" }, GpuProgramManager.Instance.ReadProgramNamesFromFile( "Materials\\Two.material" ) );
			// A file that does not exist gives an empty list.
			Assert.Empty( MaterialManager.Instance.ReadMaterialNamesFromFile( "Materials\\None.material" ) );
		}

		[Fact]
		public void ProgramWithoutItsEntryPointReportsItsError()
		{
			File.WriteAllText( Path.Combine( dataFolder.path, "Tint.cg" ), programSource );
			Start();

			string error;
			// The error names the program Tint0: the cache manager numbers the name it was given.
			// A missing entry point gives null and the error text.
			Assert.Null( GpuProgramCacheManager.Instance.AddProgram( "Tint", GpuProgramType.Fragment, "Tint.cg", "tint_main",
				"ps_2_0 arbfp1", "", out error ) );
			Assert.Equal( "Unable to compile program Tint0: entry point \"tint_main\" not found", error );

			//with its entry point it compiles, once for the same inputs
			GpuProgram program = GpuProgramCacheManager.Instance.AddProgram( "Tint", GpuProgramType.Fragment, "Tint.cg", "main",
				"ps_2_0 arbfp1", "", out error );
			Assert.Null( error );
			// Of the two profiles passed, the built program's target is arbfp1.
			Assert.Equal( "arbfp1", program.Target );
			// The same inputs a second time return the program already built, not a new one.
			Assert.Same( program, GpuProgramCacheManager.Instance.AddProgram( "Tint", GpuProgramType.Fragment, "Tint.cg", "main",
				"ps_2_0 arbfp1", "", out error ) );
		}

		//the cache of the first commit, noting the programs compiled without it
		class Cache : OnlyForLoadShaderCacheManager
		{
			/// <summary>
			/// Stays null until the manager hands over a program compiled outside the cache.
			/// </summary>
			public string given;

			protected override void OnAddCompiledShaderProgramToCache( string source, string target,
				string preprocessorDefines, string entryPoint, IntPtr data, int dataSize )
			{
				// Joins the five values with "|", reading the data as dataSize bytes of ANSI text,
				// so a single string comparison checks all of them.
				given = string.Join( "|", source, target, preprocessorDefines, entryPoint, Marshal.PtrToStringAnsi( data, dataSize ) );
			}
		}

		[Fact]
		public void ShaderCacheGivesTheProgramsOfItsFileAndIsGivenTheOthers()
		{
			//a cache file that holds the program compiled from programSource
			_ShaderCacheFile cache = _ShaderCacheFile.Create();
			byte[] compiled = System.Text.Encoding.UTF8.GetBytes( programSource );
			IntPtr data = Marshal.AllocHGlobal( compiled.Length );
			Marshal.Copy( compiled, 0, data, compiled.Length );
			// The entry's source, target, empty defines and entry point match what CreateProgram
			// later uses for Cached, so that program is found in the cache.
			cache.AddShaderProgram( programSource, "arbfp1", "", "main", data, compiled.Length );
			Marshal.FreeHGlobal( data );
			Directory.CreateDirectory( Path.Combine( dataFolder.path, "Caches", "ShaderCache" ) );
			cache.Save( Path.Combine( dataFolder.path, "Caches", "ShaderCache", "OpenGL_ShaderModel3_General.shaderCache" ), true );

			Cache cacheManager = new Cache();
			// The manager is set before Start, so the start uses it.
			RendererWorld.ShaderCacheManager = cacheManager;
			Start();

			GpuProgram cached = CreateProgram( "Cached", programSource, "main" );
			Assert.True( cached.HasLoadedFromShaderCache() );
			Assert.Equal( new[] { "tint" }, cached.DefaultParameters.GetNamedConstantNames() );
			// The cache holds the one program from the file.
			Assert.Equal( 1, cacheManager.ProgramCount );
			// A program taken from the cache is not handed back to it.
			Assert.Null( cacheManager.given );

			const string otherSource = "float4 main() : COLOR { return 1; }";
			GpuProgram other = CreateProgram( "Other", otherSource, "main" );
			Assert.False( other.HasLoadedFromShaderCache() );
			Assert.False( other.HasCompileError() );
			// Other is not in the cache, so it is compiled and passed to the override. Its data
			// part equals its source text, in the same way this test stored programSource as its
			// own compiled bytes.
			Assert.Equal( otherSource + "|arbfp1||main|" + otherSource, cacheManager.given );
		}
	}
}
