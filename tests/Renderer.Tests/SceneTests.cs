using System;
using System.Collections.Generic;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	[Collection( "Renderer" )]
	public class SceneTests
	{
		//a cube of side 2 about the origin, two triangles a face
		static Mesh CreateBoxMesh( string name )
		{
			Mesh mesh = MeshManager.Instance.CreateManual( name );
			SubMesh subMesh = mesh.CreateSubMesh();
			subMesh.UseSharedVertices = false;

			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			List<float> vertices = new List<float>();
			for( int n = 0; n < 8; n++ )
				vertices.AddRange( new float[] { ( n & 1 ) != 0 ? 1 : -1, ( n & 2 ) != 0 ? 1 : -1, ( n & 4 ) != 0 ? 1 : -1 } );
			int[] indices = { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
			byte[] vertexBytes = new byte[ vertices.Count * 4 ];
			Buffer.BlockCopy( vertices.ToArray(), 0, vertexBytes, 0, vertexBytes.Length );

			subMesh.VertexData = VertexData.CreateFromArray( declaration, vertexBytes );
			subMesh.IndexData = IndexData.CreateFromArray( indices, 0, indices.Length, false );
			subMesh.MaterialName = "BaseWhite";
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );

			mesh.SetBoundsAndRadius( new Bounds( new Vec3( -1, -1, -1 ), new Vec3( 1, 1, 1 ) ), (float)Math.Sqrt( 3 ) );
			return mesh;
		}

		static SceneNode CreateBoxNode( Vec3 position )
		{
			SceneNode node = new SceneNode();
			node.Attach( SceneManager.Instance.CreateMeshObject( "Box" ) );
			node.Position = position;
			return node;
		}

		//a camera at (0,0,10) looking at the origin, 90 degrees wide on a square viewport
		static Camera CreateCamera()
		{
			Camera camera = SceneManager.Instance.CreateCamera( "MainCamera" );
			camera.NearClipDistance = 0.1f;
			camera.FarClipDistance = 1000;
			camera.AspectRatio = 1;
			camera.Fov = new Degree( 90 );
			camera.Position = new Vec3( 0, 0, 10 );
			camera.LookAt( Vec3.Zero );
			RendererWorld.Instance.RenderWindow.AddViewport( camera );
			return camera;
		}

		static List<SceneNode> NodesIn( Sphere sphere )
		{
			List<SceneNode> result = new List<SceneNode>();
			SceneManager.Instance.GetSceneNodes( sphere, delegate( SceneNode node ) { result.Add( node ); } );
			return result;
		}

		static List<SceneNode> NodesOn( Ray ray )
		{
			List<SceneNode> result = new List<SceneNode>();
			SceneManager.Instance.GetSceneNodes( ray, delegate( SceneNode node, float scale ) { result.Add( node ); return false; } );
			return result;
		}

		static void WithScene( Action<Camera> test )
		{
			using( Form form = new Form() )
			{
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 320 ), new TestRenderer.Timer() ) );
				try
				{
					CreateBoxMesh( "Box" );
					test( CreateCamera() );
				}
				finally
				{
					RendererWorld.Shutdown();
				}
			}
		}

		[Fact]
		public void BuildsASceneRendersItAndQueriesItBySphereAndRay()
		{
			WithScene( delegate( Camera camera )
			{
				SceneNode near = CreateBoxNode( Vec3.Zero );
				SceneNode far = CreateBoxNode( new Vec3( 30, 0, 0 ) );
				RenderLight light = SceneManager.Instance.CreateLight();
				light.Type = RenderLightType.Point;
				light.Position = new Vec3( 0, 5, 5 );

				Assert.True( RendererWorld.Instance.RenderFrame() );
				far.Position = new Vec3( 5, 0, 0 );
				Assert.True( RendererWorld.Instance.RenderFrame() );

				Assert.Equal( new[] { far }, NodesIn( new Sphere( new Vec3( 6.5f, 0, 0 ), 1 ) ) );
				Assert.Equal( new[] { near }, NodesIn( new Sphere( new Vec3( 0, 0, 2 ), 1.5f ) ) );
				Assert.Empty( NodesIn( new Sphere( new Vec3( 30, 0, 0 ), 3 ) ) );
				Assert.Equal( new[] { near }, NodesOn( new Ray( new Vec3( 0, 0, 10 ), new Vec3( 0, 0, -20 ) ) ) );
				Assert.Equal( new[] { far }, NodesOn( new Ray( new Vec3( 5, 10, 0 ), new Vec3( 0, -20, 0 ) ) ) );

				//both boxes were in view of the camera and drawn, 12 triangles each
				int triangles, batches, lights;
				IList<RenderStatisticsInfo.CameraInfo> cameras;
				RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
				Assert.Equal( 24, triangles );

				Vec2 screen;
				Assert.True( camera.ProjectToScreenCoordinates( new Vec3( 5, 5, 0 ), out screen ) );
				Assert.Equal( 0.75f, screen.X, 3 );
				Assert.Equal( 0.25f, screen.Y, 3 );
			} );
		}
	}
}
