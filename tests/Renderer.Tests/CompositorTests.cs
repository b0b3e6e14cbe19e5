/*
 * Checks how the renderer parses compositor scripts, creates instances of the classes that
 * CompositorName attributes tie to each compositor, and drives their callbacks frame by frame. The
 * constructor fills the data folder, starts the renderer while capturing its log and adds one
 * viewport. The main assertions compare the static calls list, entry by entry and in order, with
 * the expected callbacks. xUnit runs the tests of one collection one at a time, so no two tests
 * touch the shared list or the renderer singletons at once.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;
using Xunit;

namespace Renderer.Tests
{
	//Compositors from a compositor script of a data folder made by the test, on the main viewport;
	//their instance and parameter classes are the test's own, named in Definitions/Renderer.config.
	//The folder's material script and a broken program script are parsed at the start.
	[Collection( "Renderer" )]
	public class CompositorTests : IDisposable
	{
		/// <summary>
		/// Blur scales the target width by 0.5 and fixes its height at 128. Identifiers 1, 2 and 3
		/// come back as the pass ids in the recorded setup and render lines. Test/Missing names a
		/// material that the folder's material script does not define, and the tests expect that
		/// compositor to be unsupported.
		/// </summary>
		const string script = @"// the scene into a texture, a half size copy made once, both laid over the scene
compositor Test/Glow
{
	technique
	{
		texture scene target_width target_height PF_A8R8G8B8
		texture blur target_width_scaled 0.5 128 PF_A8R8G8B8 PF_R8G8B8

		target scene
		{
			input previous
		}

		target blur
		{
			input none
			only_initial on
			pass render_quad
			{
				material BaseWhiteNoLighting
				identifier 1
			}
		}

		target_output
		{
			input previous
			pass render_quad
			{
				material Test/Blend
				input 0 blur
				identifier 2
			}
		}
	}
}

compositor Test/Tint
{
	technique
	{
		texture scene target_width target_height PF_R8G8B8
		target scene
		{
			input previous
		}
		target_output
		{
			pass render_quad
			{
				material BaseWhite
				input 0 scene
				identifier 3
			}
		}
	}
}

compositor Test/Missing
{
	technique
	{
		target_output
		{
			pass render_quad
			{
				material NoSuchMaterial
			}
		}
	}
}
";

		//what the instances of the test's compositors hear, in order
		public static List<string> calls = new List<string>();

		/// <summary>
		/// Records each callback as the compositor's name followed by the event, so one list shows
		/// how several instances in a chain interleave. The tests either strip the name or keep
		/// only the first three words.
		/// </summary>
		public class RecordingInstance : CompositorInstance
		{
			/// <summary>
			/// Set only by OnUpdateParameters, so the test can see which value UpdateParameters
			/// passed on.
			/// </summary>
			public float intensity;

			void Record( string text ) { calls.Add( Compositor.Name + " " + text ); }

			protected override void OnCreate() { Record( "create" ); }
			protected override void OnDestroy() { Record( "destroy" ); }
			/// <summary>
			/// Logs the definition and the size the instance is told, for example texture blur
			/// 160x128 on a 320x240 window.
			/// </summary>
			protected override void OnCreateTexture( string definitionName, ref Vec2i size ) { Record( "texture " + definitionName + " " + size.X + "x" + size.Y ); }
			//every quad pass has a material of its own, a copy named "c<number>/<material>"
			static string Local( Material material ) { return Regex.Replace( material.Name, @"^c\d+/", "local " ); }

			/// <summary>
			/// The regex swaps the c&lt;number&gt;/ prefix for "local ", so a copy named
			/// c7/Test/Blend is logged as setup 2 local Test/Blend. A name without the prefix is
			/// logged unchanged.
			/// </summary>
			protected override void OnMaterialSetup( uint passId, Material material ) { Record( "setup " + passId + " " + Local( material ) ); }
			/// <summary>
			/// The tests count these lines per frame to tell an only_initial target from a normal
			/// one.
			/// </summary>
			protected override void OnMaterialRender( uint passId, Material material, ref bool skipPass ) { Record( "render " + passId + " " + Local( material ) ); }
			/// <summary>
			/// The cast expects the parameters of Test/Glow, and only a GlowInstance is given
			/// parameters in these tests.
			/// </summary>
			protected override void OnUpdateParameters( CompositorParameters parameters ) { intensity = ( (GlowParameters)parameters ).Intensity; }
		}

		/// <summary>
		/// Ties this class to the script's Test/Glow, so AddCompositor returns a GlowInstance for
		/// that name.
		/// </summary>
		[CompositorName( "Test/Glow" )]
		public class GlowInstance : RecordingInstance
		{
		}

		[CompositorName( "Test/Tint" )]
		public class TintInstance : RecordingInstance
		{
		}

		/// <summary>
		/// Shares its name with GlowInstance, so GetCompositorParametersType( "Test/Glow" ) gives
		/// this type, and Load fills Intensity from the block attribute of that name.
		/// </summary>
		[CompositorName( "Test/Glow" )]
		public class GlowParameters : CompositorParameters
		{
			public float Intensity { get; set; }
		}

		/// <summary>
		/// xUnit builds a new class instance for each test, so every test gets its own folder and
		/// its own renderer start.
		/// </summary>
		DataFolder dataFolder = new DataFolder( nameof( CompositorTests ), "Compositors", "Materials" );
		Viewport viewport;
		List<string> startLog;

		public CompositorTests()
		{
			// The list is static and still holds the previous test's lines, so it is emptied
			// before anything records into it.
			calls.Clear();
			// The scripts must be on disk before StartRenderer, which parses them at start.
			File.WriteAllText( Path.Combine( dataFolder.path, "Compositors", "Test.compositor" ), script );
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Test.material" ),
				"material Test/Blend\n{\n\ttechnique\n\t{\n\t\tpass\n\t\t{\n\t\t\tscene_blend add\n\t\t}\n\t}\n}\n" );
			File.WriteAllText( Path.Combine( dataFolder.path, "Materials", "Broken.program" ), "vertex_program Broken cg\n{\n" );
			dataFolder.WriteRendererConfig( typeof( CompositorTests ).Assembly.Location, "compositorInstanceClassAssemblies" );

			// The lines are kept so a test can check what the start logged, such as the failed
			// program script.
			startLog = LogCapture.Lines( () => Assert.True( dataFolder.StartRenderer() ) );
			viewport = RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		[Fact]
		public void ScriptCompositorOnTheMainViewportIsSetUpRenderedAndRemoved()
		{
			CompositorManager manager = CompositorManager.Instance;
			Compositor glow = manager.GetByName( "Test/Glow" );
			Assert.Contains( glow, manager.Compositors );
			Assert.True( glow.IsSupported() );
			CompositionTechnique technique = Assert.Single( glow.Techniques );
			// Definitions and target passes keep their script order. target_output is not among
			// TargetPasses; it is OutputTargetPass.
			Assert.Equal( new[] { "scene", "blur" }, technique.TextureDefinitions.Select( t => t.Name ) );
			CompositionTechnique.TextureDefinition blur = technique.GetTextureDefinition( "blur" );
			// Size holds 0 for the scaled width and 128 for the fixed height. Both formats are
			// kept in script order.
			Assert.Equal( new Vec2i( 0, 128 ), blur.Size );
			Assert.Equal( new[] { PixelFormat.A8R8G8B8, PixelFormat.R8G8B8 }, blur.FormatList );
			Assert.Equal( new[] { "scene", "blur" }, technique.TargetPasses.Select( t => t.OutputName ) );
			CompositionTargetPass blurTarget = technique.TargetPasses[ 1 ];
			Assert.Equal( CompositionTargetPass.PassInputMode.None, blurTarget.InputMode );
			Assert.True( blurTarget.OnlyInitial );
			CompositionPass quad = Assert.Single( blurTarget.Passes );
			Assert.Equal( CompositionPass.PassType.RenderQuad, quad.Type );
			Assert.Equal( "BaseWhiteNoLighting", quad.MaterialName );
			Assert.Equal( 1u, quad.Identifier );
			Assert.Equal( CompositionTargetPass.PassInputMode.Previous, technique.OutputTargetPass.InputMode );

			// Returns an instance of the class whose attribute names the compositor, bound to its
			// one technique.
			GlowInstance instance = Assert.IsType<GlowInstance>( viewport.AddCompositor( "Test/Glow" ) );
			Assert.Same( glow, instance.Compositor );
			Assert.Same( technique, instance.Technique );
			Assert.Same( instance, Assert.Single( viewport.CompositorInstances ) );

			//parameters of the class the compositor names, read from a block
			CompositorParameters parameters = (CompositorParameters)Activator.CreateInstance( manager.GetCompositorParametersType( "Test/Glow" ) );
			TextBlock block = new TextBlock();
			block.SetAttribute( "Intensity", "0.75" );
			Assert.True( parameters.Load( block ) );
			instance.UpdateParameters( parameters );
			Assert.Equal( 0.75f, instance.intensity );

			//the textures are made when it is enabled, the quad passes set up at the next frame; the
			//only initial target renders in the first frame alone
			viewport.SetCompositorEnabled( "Test/Glow", true );
			Assert.True( instance.RealEnabled );
			Assert.True( RendererWorld.Instance.RenderFrame() );
			Assert.True( RendererWorld.Instance.RenderFrame() );
			// Enabling gives create and both textures, 320 times 0.5 being 160 and 128 fixed.
			// Frame one sets up passes 1 and 2 and renders both. Frame two renders only pass 2,
			// because blur is only_initial.
			Assert.Equal( new[] { "create", "texture scene 320x240", "texture blur 160x128", "setup 1 local BaseWhiteNoLighting",
				"setup 2 local Test/Blend", "render 1 local BaseWhiteNoLighting", "render 2 local Test/Blend", "render 2 local Test/Blend" },
				calls.Select( c => c.Substring( "Test/Glow ".Length ) ) );
			//the listeners had copies: the materials the passes name stay in the manager
			Assert.True( MaterialManager.Instance.Exists( "BaseWhiteNoLighting" ) );
			Assert.True( MaterialManager.Instance.Exists( "Test/Blend" ) );

			calls.Clear();
			viewport.RemoveCompositor( "Test/Glow" );
			Assert.Empty( viewport.CompositorInstances );
			// Destroy is checked after a frame, and it is the only line recorded after removal.
			Assert.True( RendererWorld.Instance.RenderFrame() );
			Assert.Equal( new[] { "Test/Glow destroy" }, calls );
		}

		[Fact]
		public void UnknownAndUnsupportedCompositorsAreNotAdded()
		{
			CompositorManager manager = CompositorManager.Instance;
			Assert.Null( manager.GetByName( "NoSuch" ) );
			Assert.Null( viewport.AddCompositor( "NoSuch" ) );
			//the broken program script was logged and the start went on
			Assert.Contains( startLog, l => l.Contains( "Parsing file failed \"Materials\\Broken.program\"" ) );

			//a quad pass whose material nobody has leaves the compositor without a supported technique
			Assert.False( manager.GetByName( "Test/Missing" ).IsSupported() );
			Assert.Null( viewport.AddCompositor( "Test/Missing" ) );
			// The unsupported compositor stays registered under its name, although no instance of
			// it can be added.
			Assert.True( manager.compositorNameMap.ContainsKey( "Test/Missing" ) );

			//one made in code is loaded while it has no technique; a name in use makes none
			Compositor made = manager.Create( "Test/Code" );
			made.CreateTechnique().OutputTargetPass.CreatePass().MaterialName = "BaseWhite";
			Assert.False( made.IsSupported() );
			Assert.Null( viewport.AddCompositor( "Test/Code" ) );
			// Create gives null for a name that is already taken.
			Assert.Null( manager.Create( "Test/Glow" ) );
			Assert.Empty( viewport.CompositorInstances );
		}

		[Fact]
		public void ChainRunsItsInstancesInTheOrderOfTheirPositions()
		{
			viewport.AddCompositor( "Test/Glow" );
			// Position 0 puts Tint ahead of Glow, which was added first.
			viewport.AddCompositor( "Test/Tint", 0 );
			Assert.Equal( new[] { "Test/Tint", "Test/Glow" }, viewport.CompositorInstances.Select( i => i.Compositor.Name ) );
			viewport.SetCompositorEnabled( "Test/Glow", true );
			viewport.SetCompositorEnabled( "Test/Tint", true );
			calls.Clear();
			Assert.True( RendererWorld.Instance.RenderFrame() );
			// Keeping three words drops the material name. Each instance's setups come in chain
			// order before any pass renders.
			Assert.Equal( new[] { "Test/Tint setup 3", "Test/Glow setup 1", "Test/Glow setup 2", "Test/Tint render 3", "Test/Glow render 1",
				"Test/Glow render 2" }, calls.Select( c => string.Join( " ", c.Split( ' ' ).Take( 3 ) ) ) );
		}

		[Fact]
		public void EnabledInstanceStaysOffWhileCompositorsAreNotForcedOn()
		{
			// With this switch off, Enabled keeps the requested value while RealEnabled stays
			// false, and the instance records nothing, not even create.
			RendererWorld.Instance.ForceEnableCompositors = false;
			CompositorInstance instance = viewport.AddCompositor( "Test/Glow" );
			instance.Enabled = true;
			Assert.True( instance.Enabled );
			Assert.False( instance.RealEnabled );
			calls.Clear();
			Assert.True( RendererWorld.Instance.RenderFrame() );
			Assert.Empty( calls );
		}

		[Fact]
		public void CompositorRendersItsPassesAgainAfterTheDirect3DDeviceIsRestored()
		{
			// Restarts the renderer on Direct3D9 with the test's low-level methods and timer, and
			// then adds a viewport to the new window.
			RendererWorld.Shutdown();
			Assert.True( RendererWorld.Init( "RenderSystem_Direct3D9", dataFolder.Form.Handle, new Vec2i( 320, 240 ),
				new TestRenderer.LowLevelMethods(), new TestRenderer.Timer() ) );
			RenderWindow window = RendererWorld.Instance.RenderWindow;
			CompositorInstance instance = window.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) ).AddCompositor( "Test/Tint" );
			instance.Enabled = true;
			// After this call the instance is not really enabled. It becomes so only once
			// RestoreDeviceAfterLost succeeds and a frame renders, and that frame renders pass 3
			// with its material copy again.
			window.WindowMovedOrResized( true );
			Assert.False( instance.RealEnabled );
			Assert.True( RendererWorld.Instance.RenderFrame() );
			Assert.True( RenderSystem.Instance.RestoreDeviceAfterLost() );
			calls.Clear();
			Assert.True( RendererWorld.Instance.RenderFrame() );
			Assert.True( instance.RealEnabled );
			Assert.Contains( "Test/Tint render 3 local BaseWhite", calls );
		}
	}
}
