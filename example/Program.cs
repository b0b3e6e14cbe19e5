/*
 * The host's part of starting the renderer: opens a window, points the file system at the data
 * folder beside the program, starts the renderer on the window, builds a small scene (a camera
 * and its viewport, a node with a box mesh made in code, a light), renders a few frames, prints
 * what it did and shuts the renderer down.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Windows.Forms;
using Engine.FileSystem;
using Engine.MathEx;
using Engine.Renderer;

namespace Example
{
	static class Program
	{
		const int frameCount = 3;

		[STAThread]
		static int Main()
		{
			VirtualFileSystem.ResourceDirectoryPath = Path.Combine( AppDomain.CurrentDomain.BaseDirectory, "Data" );

			using( Form form = new Form() )
			{
				form.Text = "Renderer example";
				form.ClientSize = new Size( 640, 480 );
				form.Show();

				if( !RendererWorld.Init( "RenderSystem_GL", form.Handle, new Vec2i( form.ClientSize.Width, form.ClientSize.Height ),
					new LowLevelMethods(), new Timer() ) )
				{
					Console.WriteLine( "The renderer did not start." );
					return 1;
				}
				int templates = 0;
				foreach( HighLevelMaterialTemplate template in HighLevelMaterialManager.Instance.Templates )
					templates++;
				Console.WriteLine( "Renderer started: {0}, window {1}x{2}, {3} high-level material template(s) from Data/Definitions/Renderer.config.",
					RenderSystem.Instance.Name, form.ClientSize.Width, form.ClientSize.Height, templates );

				//camera and viewport
				Camera camera = SceneManager.Instance.CreateCamera( "MainCamera" );
				camera.NearClipDistance = 0.1f;
				camera.FarClipDistance = 1000;
				camera.AspectRatio = (float)form.ClientSize.Width / form.ClientSize.Height;
				camera.Position = new Vec3( 4, 3, 6 );
				camera.LookAt( Vec3.Zero );
				Viewport viewport = RendererWorld.Instance.RenderWindow.AddViewport( camera );

				//a box made in code, on a scene node, and a light
				Mesh mesh = CreateBoxMesh( "ExampleBox" );
				MeshObject box = SceneManager.Instance.CreateMeshObject( mesh.Name );
				SceneNode node = new SceneNode();
				node.Attach( box );
				node.Position = new Vec3( 0, 0, 0 );

				RenderLight light = SceneManager.Instance.CreateLight();
				light.Type = RenderLightType.Directional;
				light.Direction = new Vec3( -1, -2, -3 ).GetNormalize();
				light.DiffuseColor = new ColorValue( 1, 1, 0.9f );

				Console.WriteLine( "Scene: {0} scene node(s), {1} movable object(s) (cameras, mesh objects, lights), mesh \"{2}\" with {3} submesh(es).",
					SceneManager.Instance.SceneNodes.Count, SceneManager.Instance.MovableObjects.Count, mesh.Name, mesh.SubMeshes.Length );

				for( int n = 0; n < frameCount; n++ )
				{
					//about 60 frames a second
					System.Threading.Thread.Sleep( 16 );
					Application.DoEvents();
					if( !RendererWorld.Instance.RenderFrame() )
						Console.WriteLine( "Frame {0} failed.", n + 1 );
				}
				Console.WriteLine( "Rendered {0} frames; frame time {1:0.000} s, step {2:0.000} s.", frameCount,
					RendererWorld.Instance.FrameRenderTime, RendererWorld.Instance.FrameRenderTimeStep );

				int triangles, batches, lights;
				IList<RenderStatisticsInfo.CameraInfo> cameras;
				RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
				Console.WriteLine( "Last frame: {0} triangles, {1} batches, {2} light(s), {3} camera(s).", triangles, batches, lights, cameras.Count );
				foreach( RenderStatisticsInfo.CameraInfo info in cameras )
				{
					Console.WriteLine( "  camera \"{0}\" ({1}): {2} scene node(s), {3} triangles, {4} batches, {5} light(s).",
						info.CameraName, info.CameraPurpose, info.SceneNodes, info.Triangles, info.Batches, info.Lights );
				}

				RendererWorld.Shutdown();
				Console.WriteLine( "Renderer shut down." );
			}
			return 0;
		}

		//a cube of side 2 about the origin: 4 vertices (position, normal) and 2 triangles a face
		static Mesh CreateBoxMesh( string name )
		{
			Mesh mesh = MeshManager.Instance.CreateManual( name );
			SubMesh subMesh = mesh.CreateSubMesh();
			subMesh.UseSharedVertices = false;

			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			declaration.AddElement( 0, 12, VertexElementType.Float3, VertexElementSemantic.Normal );

			Vec3[] normals = { Vec3.XAxis, -Vec3.XAxis, Vec3.YAxis, -Vec3.YAxis, Vec3.ZAxis, -Vec3.ZAxis };
			List<float> vertices = new List<float>();
			List<int> indices = new List<int>();
			foreach( Vec3 normal in normals )
			{
				//two axes across the face
				Vec3 u = new Vec3( normal.Y, normal.Z, normal.X );
				Vec3 v = Vec3.Cross( normal, u );
				int first = vertices.Count / 6;
				foreach( Vec2 corner in new Vec2[] { new Vec2( -1, -1 ), new Vec2( 1, -1 ), new Vec2( 1, 1 ), new Vec2( -1, 1 ) } )
				{
					Vec3 position = normal + u * corner.X + v * corner.Y;
					vertices.AddRange( new float[] { position.X, position.Y, position.Z, normal.X, normal.Y, normal.Z } );
				}
				indices.AddRange( new int[] { first, first + 1, first + 2, first, first + 2, first + 3 } );
			}
			byte[] vertexBytes = new byte[ vertices.Count * 4 ];
			Buffer.BlockCopy( vertices.ToArray(), 0, vertexBytes, 0, vertexBytes.Length );

			subMesh.VertexData = VertexData.CreateFromArray( declaration, vertexBytes );
			subMesh.IndexData = IndexData.CreateFromArray( indices.ToArray(), 0, indices.Count, false );
			subMesh.MaterialName = "BaseWhite";
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );

			mesh.SetBoundsAndRadius( new Bounds( new Vec3( -1, -1, -1 ), new Vec3( 1, 1, 1 ) ), (float)Math.Sqrt( 3 ) );
			return mesh;
		}

		//the host's clock
		class Timer : _RenderTimerManager
		{
			Stopwatch stopwatch = Stopwatch.StartNew();

			public override double GetSystemTime()
			{
				return stopwatch.Elapsed.TotalSeconds;
			}

			public override float GetEngineTime()
			{
				return (float)stopwatch.Elapsed.TotalSeconds;
			}

			public override bool IsSystemPause()
			{
				return false;
			}
		}

		//the host's lighting and shadow policy: every light lights every object, no shadows
		class LowLevelMethods : RenderingLowLevelMethods
		{
			public override void OnSceneManagementUpdateShadowSettings()
			{
			}

			public override void OnGetShadowmapCameraSetup( Camera mainCamera, RenderLight light, int directionalLightPSSMTextureIndex,
				int pointLightFaceIndex, Camera lightCamera, ref bool skipThisShadowmap )
			{
				skipThisShadowmap = true;
			}

			public override void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights )
			{
				foreach( RenderLight light in SceneManager.Instance.RenderLights )
				{
					if( light.Visible )
						outLights.Add( new LightItem( light, false ) );
				}
			}

			public override void OnSceneManagementGetShadowCastersForLight( Camera mainCamera, RenderLight light,
				int directionalLightPSSMTextureIndex, Vec3 pointLightFaceDirection, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects )
			{
			}

			public override bool OnSceneManagementIsAllowPortalSystem( Camera camera )
			{
				return false;
			}

			public override void OnSceneManagementGetObjectsForCamera( Camera camera, List<SceneNode> outSceneNodes,
				List<StaticMeshObject> outStaticMeshObjects )
			{
				outSceneNodes.AddRange( SceneManager.Instance.SceneNodes );
				outStaticMeshObjects.AddRange( SceneManager.Instance.StaticMeshObjects );
			}

			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				StaticMeshObject staticMeshObject )
			{
				staticMeshObject.SetAffectingLights( affectingLights, affectingLights.Length );
			}

			public override void OnSceneManagementGetAffectingLightsForObject( Camera camera, RenderLight[] affectingLights,
				SceneNode sceneNode )
			{
				sceneNode.SetAffectingLights( affectingLights, affectingLights.Length );
			}
		}
	}
}
