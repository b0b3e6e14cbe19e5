using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Engine.FileSystem;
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
		const string config =
			"highLevelMaterialClassAssemblies\n" +
			"{\n" +
			"\titem\n" +
			"\t{\n" +
			"\t\tfile = Renderer.dll\n" +
			"\t}\n" +
			"}\n";

		//the shader the stencil shadows material builds its programs from
		const string shadowShader =
			"void main_vp( float4 position : POSITION, uniform float4x4 worldViewProjMatrix,\n" +
			"\tuniform float4 lightPositionObjectSpace, out float4 oPosition : POSITION ) { oPosition = position; }\n" +
			"float4 main_fp( uniform float4x4 worldViewProjMatrix ) : COLOR { return 0; }\n";

		string directory = Path.Combine( Path.GetTempPath(), "HighLevelMaterialTests_" + Guid.NewGuid().ToString( "N" ) );
		Form form = new Form();

		public HighLevelMaterialTests()
		{
			Directory.CreateDirectory( Path.Combine( directory, "Definitions" ) );
			Directory.CreateDirectory( Path.Combine( directory, "Materials", "Common" ) );
			File.WriteAllText( Path.Combine( directory, "Definitions", "Renderer.config" ), config );
			File.WriteAllText( Path.Combine( directory, "Materials", "Common", "StencilShadows.cg_hlsl" ), shadowShader );
			VirtualFileSystem.ResourceDirectoryPath = directory;
		}

		public void Dispose()
		{
			RendererWorld.Shutdown();
			form.Dispose();
			VirtualFileSystem.ResourceDirectoryPath = null;
			Directory.Delete( directory, true );
		}

		void Start()
		{
			Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
		}

		void Restart()
		{
			RendererWorld.Shutdown();
			Start();
		}

		string RealPath( string name )
		{
			return Path.Combine( directory, "Materials", name );
		}

		//the messages the engine logs while the action runs
		class LogCapture : TraceListener
		{
			public List<string> lines = new List<string>();
			public override void Write( string message ) { lines.Add( message ); }
			public override void WriteLine( string message ) { lines.Add( message ); }
		}

		static string CaptureLog( Action action )
		{
			LogCapture capture = new LogCapture();
			Trace.Listeners.Add( capture );
			try
			{
				action();
			}
			finally
			{
				Trace.Listeners.Remove( capture );
			}
			return string.Join( "\n", capture.lines );
		}

		static void AssertShadowProgramsBuilt( HighLevelMaterial material )
		{
			Assert.True( material.IsBaseMaterialInitialized() );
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
			Assert.Equal( new[] { "_GuiRendererMaterial", "_StencilShadowsMaterial" },
				manager.Templates.Select( t => t.Name ).OrderBy( n => n ).ToArray() );
			HighLevelMaterialTemplate template = manager.GetTemplateByName( "_StencilShadowsMaterial" );
			Assert.Equal( typeof( _StencilShadowsMaterial ), template.ClassType );

			_StencilShadowsMaterial material = (_StencilShadowsMaterial)manager.CreateMaterial( "Test/Shadow", template );
			material.DataSource = "Shadow.source";
			material.LightType = RenderLightType.Point;
			Assert.True( material.PostCreate() );
			AssertShadowProgramsBuilt( material );
			Assert.Same( material.BaseMaterial, MaterialManager.Instance.GetByName( "Test/Shadow" ) );

			//a clone is of the same template and light type, with a base material of its own
			_StencilShadowsMaterial clone = (_StencilShadowsMaterial)manager.Clone( material, "Test/Shadow2" );
			Assert.Equal( RenderLightType.Point, clone.LightType );
			Assert.Same( template, clone.Template );
			Assert.True( clone.PostCreate() );
			AssertShadowProgramsBuilt( clone );
			Assert.NotSame( material.BaseMaterial, clone.BaseMaterial );

			Assert.True( manager.SaveMaterial( material, RealPath( "Shadow.highMaterial" ) ) );
			Assert.Equal( "Test/Shadow", manager.ReadMaterialNameFromFile( "Materials\\Shadow.highMaterial" ) );

			//the next start loads it from the data folder
			Restart();
			manager = HighLevelMaterialManager.Instance;
			HighLevelMaterial loaded = Assert.Single( manager.Materials );
			Assert.Equal( "Test/Shadow", loaded.Name );
			Assert.Same( manager.GetTemplateByName( "_StencilShadowsMaterial" ), loaded.Template );
			Assert.Equal( "Shadow.source", loaded.DataSource );
			Assert.Equal( "Materials\\Shadow.highMaterial", loaded.FileName );
			Assert.Equal( "Materials\\Shadow.highMaterial", loaded.BaseMaterial._OwnerHighLevelMaterialFileName );
			AssertShadowProgramsBuilt( loaded );

			//disposed, it leaves both managers
			loaded.Dispose();
			Assert.Null( manager.GetMaterialByName( "Test/Shadow" ) );
			Assert.Null( MaterialManager.Instance.GetByName( "Test/Shadow" ) );
		}
	}
}
