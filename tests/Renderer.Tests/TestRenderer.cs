using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;
using Engine.Utils;

namespace Renderer.Tests
{
	//Starts the renderer as a host does: on a form, with the host's clock and lighting policy.
	//Tests that start it belong to the collection "Renderer", which runs one test at a time.
	static class TestRenderer
	{
		//the host's clock, set by the test
		public class Timer : _RenderTimerManager
		{
			public float time;

			public override double GetSystemTime() { return time; }
			public override float GetEngineTime() { return time; }
			public override bool IsSystemPause() { return false; }
		}

		//the host's lighting policy: no lights, no shadows
		public class LowLevelMethods : RenderingLowLevelMethods
		{
			public override void OnSceneManagementUpdateShadowSettings() { }
			public override void OnGetShadowmapCameraSetup( Camera mainCamera, RenderLight light, int directionalLightPSSMTextureIndex,
				int pointLightFaceIndex, Camera lightCamera, ref bool skipThisShadowmap ) { }
			public override void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights ) { }
			public override void OnSceneManagementGetShadowCastersForLight( Camera mainCamera, RenderLight light,
				int directionalLightPSSMTextureIndex, Vec3 pointLightFaceDirection, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects ) { }
			public override bool OnSceneManagementIsAllowPortalSystem( Camera camera ) { return false; }
			public override void OnSceneManagementGetObjectsForCamera( Camera camera, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects ) { }
			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				StaticMeshObject staticMeshObject ) { }
			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				SceneNode sceneNode ) { }
		}

		public static bool Start( Form form, Vec2i size, Timer timer, RenderingLowLevelMethods lowLevelMethods = null )
		{
			return RendererWorld.Init( "RenderSystem_GL", form.Handle, size, lowLevelMethods ?? new LowLevelMethods(), timer );
		}
	}

	//A folder of the test's own in the temp folder, with the folders named made in it; disposing deletes
	//it with all it holds.
	class TempFolder : IDisposable
	{
		public readonly string path;

		public TempFolder( string name, params string[] folders )
		{
			path = Path.Combine( Path.GetTempPath(), name + "_" + Guid.NewGuid().ToString( "N" ) );
			Directory.CreateDirectory( path );
			foreach( string folder in folders )
				Directory.CreateDirectory( Path.Combine( path, folder ) );
		}

		public virtual void Dispose()
		{
			Directory.Delete( path, true );
		}
	}

	//A temp folder that is the resource directory until it is disposed, and the form the test starts
	//the renderer on; disposing shuts a started renderer down first.
	class DataFolder : TempFolder
	{
		Form form;

		public DataFolder( string name, params string[] folders )
			: base( name, folders )
		{
			VirtualFileSystem.ResourceDirectoryPath = path;
		}

		public Form Form
		{
			get { return form; }
		}

		//starts the renderer in a window of 320x240, on the same form each time
		public bool StartRenderer( TestRenderer.Timer timer = null )
		{
			if( form == null )
				form = new Form();
			return TestRenderer.Start( form, new Vec2i( 320, 240 ), timer ?? new TestRenderer.Timer() );
		}

		//copies a file or folder of the example's data folder, all of it by default, to the same place in this one
		public void CopyExampleData( string name = "" )
		{
			for( DirectoryInfo d = new DirectoryInfo( AppDomain.CurrentDomain.BaseDirectory ); d != null; d = d.Parent )
			{
				string exampleData = Path.Combine( d.FullName, "example", "Data" );
				if( Directory.Exists( exampleData ) )
				{
					CopyPath( Path.Combine( exampleData, name ), Path.Combine( path, name ) );
					return;
				}
			}
			throw new DirectoryNotFoundException( "example/Data" );
		}

		static void CopyPath( string source, string destination )
		{
			if( File.Exists( source ) )
			{
				File.Copy( source, destination );
				return;
			}
			Directory.CreateDirectory( destination );
			foreach( string entry in Directory.GetFileSystemEntries( source ) )
				CopyPath( entry, Path.Combine( destination, Path.GetFileName( entry ) ) );
		}

		//Definitions/Renderer.config naming the assembly file in each of the lists
		public void WriteRendererConfig( string assemblyFile, params string[] lists )
		{
			TextBlock config = new TextBlock();
			foreach( string list in lists )
				config.AddChild( list ).AddChild( "item" ).SetAttribute( "file", assemblyFile );
			Directory.CreateDirectory( Path.Combine( path, "Definitions" ) );
			File.WriteAllText( Path.Combine( path, "Definitions", "Renderer.config" ), config.DumpToString() );
		}

		public override void Dispose()
		{
			if( form != null )
			{
				RendererWorld.Shutdown();
				form.Dispose();
			}
			VirtualFileSystem.ResourceDirectoryPath = null;
			base.Dispose();
		}
	}

	//Collects the lines the log writes from its making until it is disposed.
	class LogCapture : TraceListener
	{
		public readonly List<string> lines = new List<string>();

		public LogCapture()
		{
			Trace.Listeners.Add( this );
		}

		//the lines logged while the action runs
		public static List<string> Lines( Action action )
		{
			using( LogCapture capture = new LogCapture() )
			{
				action();
				return capture.lines;
			}
		}

		public override void Write( string message ) { lines.Add( message ); }
		public override void WriteLine( string message ) { lines.Add( message ); }

		protected override void Dispose( bool disposing )
		{
			Trace.Listeners.Remove( this );
			base.Dispose( disposing );
		}
	}
}
