/*
 * Tests the scene manager on the test renderer. Every test runs inside WithScene, which starts the
 * renderer on a hidden 320x320 form, builds a box mesh named "Box" and a camera at (0,0,10), and
 * shuts the renderer down in finally. Helpers build box nodes and static boxes from the same 8
 * corners and 36 indices, turn query callbacks into lists or sorted index strings, and read the
 * last frame's triangle and light counts from perFrameStatistics. Most tests render a frame and
 * then check queries by bounds, sphere, box, planes, frustum and ray, or the numbers the frame
 * counted. Some tests replace scene hooks (_FindVisibleObjects, _FindStencilShadowCastersForLight)
 * or pass a LowLevelMethods host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	/// <summary>
	/// The tests share the static renderer instances, so this collection keeps them from running in
	/// parallel with the world tests.
	/// </summary>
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
			// Vertex n takes the signs of x, y and z from bits 0, 1 and 2, so n = 6 (binary 110)
			// gives (-1, 1, 1), and the 8 values of n give the 8 corners.
			for( int n = 0; n < 8; n++ )
				vertices.AddRange( new float[] { ( n & 1 ) != 0 ? 1 : -1, ( n & 2 ) != 0 ? 1 : -1, ( n & 4 ) != 0 ? 1 : -1 } );
			// These are 12 triangles of three indices each. Each pair covers the four corners that
			// share one bit; the first six indices use corners 0, 1, 3 and 2, whose z bit is
			// clear, so they form the z = -1 face. This is why every box counts 12 triangles in a
			// frame.
			int[] indices = { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
			// Each float takes four bytes, so 24 floats give 96 bytes. BlockCopy moves the raw
			// float bits into the byte array that CreateFromArray reads.
			byte[] vertexBytes = new byte[ vertices.Count * 4 ];
			Buffer.BlockCopy( vertices.ToArray(), 0, vertexBytes, 0, vertexBytes.Length );

			subMesh.VertexData = VertexData.CreateFromArray( declaration, vertexBytes );
			subMesh.IndexData = IndexData.CreateFromArray( indices, 0, indices.Length, false );
			subMesh.MaterialName = "BaseWhite";
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );

			// The radius sqrt(3), about 1.732, is the distance from the centre to a corner. The
			// rendering distance test further down depends on this radius.
			mesh.SetBoundsAndRadius( new Bounds( new Vec3( -1, -1, -1 ), new Vec3( 1, 1, 1 ) ), (float)Math.Sqrt( 3 ) );
			return mesh;
		}

		/// <summary>
		/// The mesh object uses the mesh named "Box", which only exists after WithScene has called
		/// CreateBoxMesh.
		/// </summary>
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
			// The tests check for the name "MainCamera" in the frame statistics and in the Render
			// event.
			Camera camera = SceneManager.Instance.CreateCamera( "MainCamera" );
			camera.NearClipDistance = 0.1f;
			camera.FarClipDistance = 1000;
			camera.AspectRatio = 1;
			// A 90 degree view on an aspect of 1 reaches as far to the side as it reaches ahead:
			// at depth 40 it covers x from -40 to 40.
			camera.Fov = new Degree( 90 );
			camera.Position = new Vec3( 0, 0, 10 );
			camera.LookAt( Vec3.Zero );
			// Once the camera has a viewport on the window, each RenderFrame draws through it.
			RendererWorld.Instance.RenderWindow.AddViewport( camera );
			return camera;
		}

		static List<SceneNode> NodesIn( Sphere sphere )
		{
			List<SceneNode> result = new List<SceneNode>();
			// The nodes are kept in the order the query reports them, so callers that compare
			// whole arrays expect one node or none.
			SceneManager.Instance.GetSceneNodes( sphere, delegate( SceneNode node ) { result.Add( node ); } );
			return result;
		}

		static List<SceneNode> NodesOn( Ray ray )
		{
			List<SceneNode> result = new List<SceneNode>();
			// Each node the ray query reports is collected, and the callback returns false to the
			// query.
			SceneManager.Instance.GetSceneNodes( ray, delegate( SceneNode node, float scale ) { result.Add( node ); return false; } );
			return result;
		}

		//the indices of what a query gives, in order
		static string Found<T>( List<T> all, Action<Action<T>> query )
		{
			List<int> result = new List<int>();
			// Each item is turned into its index in all, so a result that is not in the list comes
			// out as -1.
			query( delegate( T item ) { result.Add( all.IndexOf( item ) ); } );
			// Sorting makes the string independent of the order the scene graph reports in, so
			// finding node 1 and then node 0 gives "0,1".
			result.Sort();
			return string.Join( ",", result );
		}

		[Fact]
		public void TheQueriesGiveTheSameObjectsOnEachSceneGraph()
		{
			WithScene( delegate( Camera camera )
			{
				SceneManager scene = SceneManager.Instance;
				List<SceneNode> nodes = new List<SceneNode>();
				// Index 0 sits at the origin, 1 at (5,0,0), 2 at (0,5,-10) and 3 at (60,0,-30).
				// The static box is at (0,-7,0).
				foreach( Vec3 position in new Vec3[] { Vec3.Zero, new Vec3( 5, 0, 0 ), new Vec3( 0, 5, -10 ), new Vec3( 60, 0, -30 ) } )
					nodes.Add( CreateBoxNode( position ) );
				List<StaticMeshObject> statics = new List<StaticMeshObject>();
				statics.Add( CreateStaticBox( new Vec3( 0, -7, 0 ) ) );
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// The camera never moves, so this one frustum serves all three scene graph types.
				Frustum frustum = FrustumUtils.GetFrustumByCamera( camera );

				foreach( SceneGraphTypes type in new SceneGraphTypes[] { SceneGraphTypes.Simple, SceneGraphTypes.Quadtree, SceneGraphTypes.Octree } )
				{
					// After each switch every query runs again, so each graph type has to give the
					// same answers.
					scene._ChangeSceneGraphType( type );
					Assert.Equal( type, scene._SceneGraph.Type );

					// The bounds run from x = -2 to 6, which reaches box 0 (-1..1) and box 1
					// (4..6) but not box 2, whose z range is -11..-9.
					Assert.Equal( "0,1", Found( nodes, f => scene.GetSceneNodes( new Bounds( new Vec3( -2, -2, -2 ), new Vec3( 6, 2, 2 ) ), n => f( n ) ) ) );
					Assert.Equal( "2", Found( nodes, f => scene.GetSceneNodes( new Sphere( new Vec3( 0, 5, -10 ), 1.5f ), n => f( n ) ) ) );
					Box box = new Box( new Vec3( 0, -7, 0 ), new Vec3( 2, 2, 2 ), Mat3.Identity );
					// The box around (0,-7,0) meets only the static box; node 0 ends at y = -1.
					Assert.Equal( "", Found( nodes, f => scene.GetSceneNodes( box, n => f( n ) ) ) );
					Assert.Equal( "0", Found( statics, f => scene.GetStaticMeshObjects( box, n => f( n ) ) ) );
					Plane[] planes = { Plane.FromPointAndNormal( new Vec3( 20, 0, 0 ), Vec3.XAxis ) };
					// Only node 3, at x = 59..61, lies on the side of the plane at x = 20 that its
					// normal points to.
					Assert.Equal( "3", Found( nodes, f => scene.GetSceneNodes( planes, n => f( n ) ) ) );
					Assert.Equal( "", Found( statics, f => scene.GetStaticMeshObjects( planes, n => f( n ) ) ) );
					// Node 3 is at depth 40 in front of the camera, where the 90 degree view
					// reaches only x = 40, so the frustum leaves it out.
					Assert.Equal( "0,1,2", Found( nodes, f => scene.GetSceneNodes( frustum, true, n => f( n ) ) ) );
					Assert.Equal( "0", Found( statics, f => scene.GetStaticMeshObjects( frustum, false, n => f( n ) ) ) );
					// The ray starts at z = 10 and runs 20 units down to z = -10. It passes
					// through box 0 and misses box 2, which sits at y = 5.
					Assert.Equal( "0", Found( nodes, f => scene.GetSceneNodes( new Ray( new Vec3( 0, 0, 10 ), new Vec3( 0, 0, -20 ) ), ( n, scale ) => { f( n ); return false; } ) ) );
					Assert.Equal( "0", Found( statics, f => scene.GetStaticMeshObjects( new Ray( new Vec3( 0, -7, 10 ), new Vec3( 0, 0, -20 ) ), ( n, scale ) => { f( n ); return false; } ) ) );
					// The minimum takes x = -1 from box 0, y = -8 from the bottom of the static
					// box and z = -31 from node 3. The maximum takes x = 61 from node 3, y = 6
					// from box 2 and z = 1 from the front faces.
					Assert.Equal( new Bounds( new Vec3( -1, -8, -31 ), new Vec3( 61, 6, 1 ) ), scene.GetTotalObjectsBounds() );
				}
			} );
		}

		//a box of side 2 about the position, as static geometry
		static StaticMeshObject CreateStaticBox( Vec3 position )
		{
			VertexDeclaration declaration = HardwareBufferManager.Instance.CreateVertexDeclaration();
			declaration.AddElement( 0, 0, VertexElementType.Float3, VertexElementSemantic.Position );
			List<float> vertices = new List<float>();
			for( int n = 0; n < 8; n++ )
			{
				// The corners are shifted into place here, so position (0,-7,0) with n = 2 gives
				// (-1,-6,-1).
				vertices.AddRange( new float[] { position.X + ( ( n & 1 ) != 0 ? 1 : -1 ), position.Y + ( ( n & 2 ) != 0 ? 1 : -1 ),
					position.Z + ( ( n & 4 ) != 0 ? 1 : -1 ) } );
			}
			byte[] vertexBytes = new byte[ vertices.Count * 4 ];
			Buffer.BlockCopy( vertices.ToArray(), 0, vertexBytes, 0, vertexBytes.Length );
			VertexData vertexData = VertexData.CreateFromArray( declaration, vertexBytes );
			HardwareBufferManager.Instance.DestroyVertexDeclaration( declaration );
			int[] indices = { 0, 1, 3, 0, 3, 2, 4, 6, 7, 4, 7, 5, 0, 4, 5, 0, 5, 1, 2, 3, 7, 2, 7, 6, 0, 2, 6, 0, 6, 4, 1, 5, 7, 1, 7, 3 };
			IndexData indexData = IndexData.CreateFromArray( indices, 0, indices.Length, false );
			Bounds bounds = new Bounds( position - new Vec3( 1, 1, 1 ), position + new Vec3( 1, 1, 1 ) );
			// Because the vertices are already placed, the object gets a zero position, identity
			// rotation and unit scale, and its bounds are passed in beside them.
			return SceneManager.Instance.CreateStaticMeshObject( bounds, Vec3.Zero, Quat.Identity, new Vec3( 1, 1, 1 ), null, vertexData, indexData, true );
		}

		[Fact]
		public void DetachAndAttachMoveAnObjectsBounds()
		{
			WithScene( delegate( Camera camera )
			{
				SceneNode from = CreateBoxNode( Vec3.Zero );
				// The target node starts empty, 10 units along x from the box.
				SceneNode to = new SceneNode();
				to.Position = new Vec3( 10, 0, 0 );
				MeshObject box = (MeshObject)from.MovableObjects[ 0 ];
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// A sphere of radius 0.8 at z = 1.5 spans z = 0.7..2.3, so it touches the front
				// face (z = 1) of a box only at that x.
				Assert.Equal( new[] { from }, NodesIn( new Sphere( new Vec3( 0, 0, 1.5f ), 0.8f ) ) );
				Assert.Empty( NodesIn( new Sphere( new Vec3( 10, 0, 1.5f ), 0.8f ) ) );

				from.Detach( box );
				to.Attach( box );
				Assert.Same( to, box.ParentSceneNode );
				// After the move the box spans x = 9..11 around its new node at 10.
				Assert.Equal( new Bounds( new Vec3( 9, -1, -1 ), new Vec3( 11, 1, 1 ) ), to.GetWorldBounds() );
				//a node with nothing attached is a point at its position
				Assert.Equal( new Bounds( Vec3.Zero ), from.GetWorldBounds() );
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Empty( NodesIn( new Sphere( new Vec3( 0, 0, 1.5f ), 0.8f ) ) );
				Assert.Equal( new[] { to }, NodesIn( new Sphere( new Vec3( 10, 0, 1.5f ), 0.8f ) ) );

				//scale and rotation of the node apply to what it holds
				to.Scale = new Vec3( 2, 1, 1 );
				// The rotation turns local x onto world y, so the doubled x extent of 4 now spans
				// y = -2..2. The 0.001 tolerance absorbs rounding from the rotation.
				to.Rotation = Quat.FromDirectionZAxisUp( Vec3.YAxis );
				Bounds bounds = to.GetWorldBounds();
				Assert.True( bounds.Minimum.Equals( new Vec3( 9, -2, -1 ), 0.001f ) && bounds.Maximum.Equals( new Vec3( 11, 2, 1 ), 0.001f ), bounds.ToString() );
			} );
		}

		[Fact]
		public void ADestroyedObjectLeavesTheQueriesAndTheFrame()
		{
			WithScene( delegate( Camera camera )
			{
				SceneNode kept = CreateBoxNode( Vec3.Zero );
				SceneNode destroyed = CreateBoxNode( new Vec3( 3, 0, 0 ) );
				SceneNode emptied = CreateBoxNode( new Vec3( -3, 0, 0 ) );
				// The static box is not a scene node, so the sphere query below counts three
				// nodes.
				StaticMeshObject staticBox = CreateStaticBox( new Vec3( 0, 3, 0 ) );
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Sphere all = new Sphere( Vec3.Zero, 10 );
				Assert.Equal( 3, NodesIn( all ).Count );
				// The 36 triangles are the three node boxes at 12 each.
				Assert.Equal( 36, LastFrameTriangles() );

				// Disposing the node removes it together with its box. Disposing the mesh object
				// alone leaves its node in the scene with nothing attached.
				destroyed.Dispose();
				MovableObject meshObject = emptied.MovableObjects[ 0 ];
				meshObject.Dispose();
				staticBox.Dispose();
				Assert.Empty( emptied.MovableObjects );
				Assert.Null( meshObject.ParentSceneNode );
				Assert.DoesNotContain( meshObject, SceneManager.Instance.MovableObjects );
				Assert.Empty( SceneManager.Instance.StaticMeshObjects );
				Assert.True( RendererWorld.Instance.RenderFrame() );

				List<SceneNode> found = NodesIn( all );
				// Sorting by whether x is 0 puts the kept node first, whatever order the query
				// gave.
				Assert.Equal( new[] { kept, emptied }, found.OrderBy( n => n.Position.X == 0 ? 0 : 1 ).ToArray() );
				// The emptied node is now only a point at (-3,0,0), so the sphere that touched the
				// front face of its box finds nothing.
				Assert.Empty( NodesIn( new Sphere( new Vec3( -3, 0, 1.5f ), 0.8f ) ) );
				List<StaticMeshObject> statics = new List<StaticMeshObject>();
				SceneManager.Instance.GetStaticMeshObjects( all, s => statics.Add( s ) );
				Assert.Empty( statics );
				// Only the kept box is drawn now: 12 triangles.
				Assert.Equal( 12, LastFrameTriangles() );
			} );
		}

		static int LastFrameTriangles()
		{
			int triangles, batches, lights;
			IList<RenderStatisticsInfo.CameraInfo> cameras;
			// The numbers belong to the last rendered frame, so callers read them after
			// RenderFrame.
			RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
			return triangles;
		}

		[Fact]
		public void TheCameraRayForTheViewportCentrePointsAlongTheCameraDirection()
		{
			WithScene( delegate( Camera camera )
			{
				camera.Position = new Vec3( 3, 4, 5 );
				camera.LookAt( new Vec3( 10, -2, -7 ) );
				// The direction is (7,-6,-12) normalized.
				Vec3 direction = ( new Vec3( 10, -2, -7 ) - new Vec3( 3, 4, 5 ) ).GetNormalize();
				Assert.True( camera.Direction.Equals( direction, 0.0001f ), camera.Direction.ToString() );

				Ray ray = camera.GetCameraToViewportRay( new Vec2( 0.5f, 0.5f ) );
				Assert.True( ray.Direction.GetNormalize().Equals( direction, 0.0001f ), ray.Direction.ToString() );
				// The length of the ray's direction equals the far clip distance of 1000, checked
				// to two decimals.
				Assert.Equal( camera.FarClipDistance, ray.Direction.Length(), 2 );
				//from the near plane, on the line of sight
				Assert.True( ray.Origin.Equals( camera.Position + direction * camera.NearClipDistance, 0.001f ), ray.Origin.ToString() );

				//a corner ray leaves the centre line by the half field of view
				Ray corner = camera.GetCameraToViewportRay( new Vec2( 1, 0 ) );
				float cos = Vec3.Dot( corner.Direction.GetNormalize(), direction );
				// On a square 90 degree view the corner lies at (1,1,1) in camera space at unit
				// depth, so its cosine to the axis is 1 / sqrt(3), about 0.577.
				Assert.Equal( 1 / Math.Sqrt( 3 ), cos, 3 );

				//the frustum of the camera holds what lies ahead and not what lies behind
				Frustum frustum = FrustumUtils.GetFrustumByCamera( camera );
				// These are points 50 units ahead of and behind the camera, each held as zero-size
				// bounds.
				Bounds ahead = new Bounds( camera.Position + direction * 50 ), behind = new Bounds( camera.Position - direction * 50 );
				Assert.True( frustum.IsIntersectsFast( ref ahead ) );
				Assert.False( frustum.IsIntersectsFast( ref behind ) );
				Vec2 screen;
				// A point on the line of sight projects to the screen centre (0.5, 0.5). A point
				// behind the camera does not project, and the call returns false.
				Assert.True( camera.ProjectToScreenCoordinates( camera.Position + direction * 50, out screen ) );
				Assert.Equal( 0.5f, screen.X, 4 );
				Assert.Equal( 0.5f, screen.Y, 4 );
				Assert.False( camera.ProjectToScreenCoordinates( camera.Position - direction * 50, out screen ) );

				//a target straight along the fixed up axis turns the camera to the side of where it stands
				camera.LookAt( camera.Position + camera.FixedUp * 6 );
				Vec3 side = new Vec3( camera.FixedUp.Y, camera.FixedUp.X, camera.FixedUp.Z );
				Assert.True( camera.Direction.Equals( side, 0.0001f ), camera.Direction.ToString() );
			} );
		}

		static void WithScene( Action<Camera> test, RenderingLowLevelMethods lowLevelMethods = null )
		{
			using( Form form = new Form() )
			{
				// A 320x320 window gives an aspect of 1, which matches the camera made by
				// CreateCamera. The optional host is passed on to the start.
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 320 ), new TestRenderer.Timer(), lowLevelMethods ) );
				try
				{
					CreateBoxMesh( "Box" );
					test( CreateCamera() );
				}
				finally
				{
					// Shutting down in finally leaves the renderer stopped even when an assert
					// fails, so the next test can start it again.
					RendererWorld.Shutdown();
				}
			}
		}

		//what a game draws: the nodes and static geometry in the camera's frustum
		static void FindVisibleObjectsInFrustum( Camera camera, bool onlyShadowCasters )
		{
			SceneManager scene = SceneManager.Instance;
			// The scene nodes are brought into the object manager before the frustum is queried.
			scene._UpdateSceneNodesIntoObjectManager();
			_IrradianceVolumeCellLightsInfo cellLights = default( _IrradianceVolumeCellLightsInfo );
			RenderLight[] lights = scene._GetLightsAffectingFrustum();
			Frustum frustum = FrustumUtils.GetFrustumByCamera( camera );
			// Each node and static mesh object in the frustum is added to the current render queue
			// with the lights that affect the frustum, sharing one default cell-lights value by
			// ref.
			scene.GetSceneNodes( frustum, false, n => n._AddToCurrentRenderQueue( camera, onlyShadowCasters, false, ref cellLights, lights ) );
			scene.GetStaticMeshObjects( frustum, false, s => s._AddToCurrentRenderQueue( camera, onlyShadowCasters, false, ref cellLights, lights ) );
		}

		[Fact]
		public void EffectsAndStaticGeometryAreDrawnAndFoundByWhatTheyHold()
		{
			WithScene( delegate( Camera camera )
			{
				SceneManager scene = SceneManager.Instance;
				// With this hook the frame draws static geometry found in the frustum as well as
				// the nodes.
				scene._FindVisibleObjects = FindVisibleObjectsInFrustum;

				//two billboards of size 1: the set's bounds reach both
				BillboardSet billboards = scene.CreateBillboardSet( 1 );
				billboards.DefaultSize = new Vec2( 1, 1 );
				billboards.CreateBillboard( new Vec3( -4, 0, 0 ) );
				billboards.CreateBillboard( new Vec3( 4, 0, 0 ), new ColorValue( 1, 0, 0 ) );
				Assert.Equal( 2, billboards.Billboards.Length );
				SceneNode billboardNode = new SceneNode();
				billboardNode.Attach( billboards );

				//a trail behind a moving node
				SceneNode mover = new SceneNode();
				mover.Position = new Vec3( 0, 6, 0 );
				RibbonTrail trail = scene.CreateRibbonTrail();
				// A width of 1 gives the trail's segments area to draw.
				trail.Chains[ 0 ].InitialWidth = 1;
				trail.AddNode( mover );
				SceneNode trailNode = new SceneNode();
				trailNode.Attach( trail );

				SceneNode dummyNode = new SceneNode();
				dummyNode.Position = new Vec3( 0, -20, 0 );
				dummyNode.Attach( scene.CreateDummyMovableObject() );
				StaticMeshObject staticBox = CreateStaticBox( new Vec3( 0, 0, -5 ) );
				CreateStaticBox( new Vec3( 0, 0, 30 ) ); //behind the camera

				Assert.True( RendererWorld.Instance.RenderFrame() );
				for( int n = 1; n <= 3; n++ )
				{
					// Over three frames the mover goes to x = 2, 4 and 6, and the trail node is
					// forced to update its transform each time.
					mover.Position = new Vec3( 2 * n, 6, 0 );
					trailNode._SetForceUpdateTransform();
					Assert.True( RendererWorld.Instance.RenderFrame() );
				}

				// The sphere at x = 4.5 overlaps the unit billboard at x = 4 and none of the other
				// objects.
				Assert.Equal( new[] { billboardNode }, NodesIn( new Sphere( new Vec3( 4.5f, 0, 0 ), 0.2f ) ) );
				// The point (1,6,0) lies on the trail's path from x = 0 to 6.
				Assert.Equal( new[] { trailNode }, NodesIn( new Sphere( new Vec3( 1, 6, 0 ), 0.2f ) ) );
				Assert.Equal( new[] { dummyNode }, NodesIn( new Sphere( new Vec3( 0, -20, 0 ), 0.2f ) ) );
				List<StaticMeshObject> statics = new List<StaticMeshObject>();
				scene.GetStaticMeshObjects( new Sphere( new Vec3( 0, 0, -5 ), 0.5f ), s => statics.Add( s ) );
				Assert.Equal( new[] { staticBox }, statics );
				//culling turned off and on again gives the box back to the scene graph
				staticBox.AllowSceneManagementCulling = false;
				staticBox.AllowSceneManagementCulling = true;
				statics.Clear();
				scene.GetStaticMeshObjects( new Sphere( new Vec3( 0, 0, -5 ), 0.5f ), s => statics.Add( s ) );
				Assert.Equal( new[] { staticBox }, statics );

				//2 billboards, 3 trail segments and the static box in front of the camera
				Assert.Equal( 2 * 2 + 3 * 2 + 12, LastFrameTriangles() );

				//a trail no longer follows a removed node
				trail.RemoveNode( mover );
				mover.Position = new Vec3( 20, 6, 0 );
				trailNode._SetForceUpdateTransform();
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// After the mover jumps to x = 20 the trail's bounds stay below x = 10.
				Assert.True( trailNode.GetWorldBounds().Maximum.X < 10, trailNode.GetWorldBounds().ToString() );
			} );
		}

		[Fact]
		public void AnObjectIsDrawnOnlyWhenVisibleWithinItsDistanceAndAllowedByItsHandler()
		{
			WithScene( delegate( Camera camera )
			{
				SceneNode node = CreateBoxNode( Vec3.Zero );
				MovableObject box = node.MovableObjects[ 0 ];
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Equal( 12, LastFrameTriangles() );

				box.Visible = false;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// A hidden box draws no triangles; it is made visible again before the distance
				// checks.
				Assert.Equal( 0, LastFrameTriangles() );
				box.Visible = true;

				//the camera is 10 from the box's centre, 10 - sqrt( 3 ) from its bounding sphere
				box.RenderingDistance = 8;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Equal( 0, LastFrameTriangles() );
				box.RenderingDistance = 8.5f;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Equal( 12, LastFrameTriangles() );

				List<Camera> asked = new List<Camera>();
				// The handler sees each camera that adds the box, and setting allowRender to false
				// keeps the box out of the frame.
				box.AddToRenderQueue += delegate( MovableObject sender, Camera c, bool onlyShadowCasters, ref bool allowRender )
				{
					asked.Add( c );
					allowRender = false;
				};
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// Only the main camera asks, once in this frame.
				Assert.Equal( new[] { camera }, asked );
				Assert.Equal( 0, LastFrameTriangles() );
			} );
		}

		[Fact]
		public void SceneSettingsTellOfTheirChangesAndEachCameraIsAnnounced()
		{
			WithScene( delegate( Camera camera )
			{
				SceneManager scene = SceneManager.Instance;
				List<string> changes = new List<string>();
				scene.FogAndShadowSettingsChanged += ( fogModeChanged, shadowTechniqueChanged ) => changes.Add( fogModeChanged + " " + shadowTechniqueChanged );

				scene._SetFog( FogMode.Linear, new ColorValue( 0.5f, 0.5f, 0.5f ), 0.01f, 10, 100 );
				scene._SetFog( FogMode.Linear, new ColorValue( 0.5f, 0.5f, 0.5f ), 0.01f, 10, 100 );
				scene._SetFog( FogMode.Linear, new ColorValue( 0.5f, 0.5f, 0.5f ), 0.01f, 10, 200 );
				// The first call changes the fog mode and reports "True False". The identical
				// second call reports nothing. The third call changes only the end distance and
				// reports "False False".
				Assert.Equal( new[] { "True False", "False False" }, changes );
				Assert.Equal( 200, scene.GetFogEnd() );
				changes.Clear();

				//held back changes are told once, together
				scene.SetPreventFogAndShadowSettingsChangedEvent( true );
				scene.ShadowTechnique = ShadowTechniques.ShadowmapMedium;
				scene.ShadowColor = new ColorValue( 0.1f, 0.2f, 0.3f );
				scene.ShadowFarDistance = 50;
				scene._ResetFog();
				Assert.Empty( changes );
				// Releasing the hold raises one event with both flags true: the shadow technique
				// changed, and _ResetFog changed the fog mode to None.
				scene.SetPreventFogAndShadowSettingsChangedEvent( false );
				Assert.Equal( new[] { "True True" }, changes );
				Assert.True( scene.IsShadowTechniqueShadowmapBased() );
				Assert.Equal( new ColorValue( 0.1f, 0.2f, 0.3f ), scene.ShadowColor );
				Assert.Equal( FogMode.None, scene.GetFogMode() );

				//each camera rendered is announced, the viewport's and a second window camera's
				Camera second = scene.CreateCamera( "Second" );
				RendererWorld.Instance.RenderWindow.AddViewport( second, 1 );
				List<string> rendered = new List<string>();
				scene.Render += ( c, onlyShadowCasters ) => rendered.Add( c.Name );
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// The cameras are announced in viewport order: MainCamera first, then Second.
				Assert.Equal( new[] { "MainCamera", "Second" }, rendered );
			} );
		}

		[Fact]
		public void TheSkyBoxFollowsTheCameraOutsideTheQueries()
		{
			WithScene( delegate( Camera camera )
			{
				SceneManager scene = SceneManager.Instance;
				CreateBoxNode( Vec3.Zero );
				// The count is taken before the sky box so the test can see it add exactly one
				// node and remove it again.
				int nodes = scene.SceneNodes.Count;
				string[] materials = { "SkyFront", "SkyBack", "SkyLeft", "SkyRight", "SkyUp", "SkyDown" };
				Assert.True( scene._SetSkyBox( materials, "Sky", new ColorValue( 0.5f, 0.5f, 1 ) ) );
				Assert.Equal( nodes + 1, scene.SceneNodes.Count );
				// The sky node is the only node with six objects: one plane per material, in the
				// order of the material list.
				SceneNode sky = scene.SceneNodes.Single( n => n.MovableObjects.Count == 6 );
				MeshObject[] planes = sky.MovableObjects.Cast<MeshObject>().ToArray();
				Assert.Equal( materials, planes.Select( p => p.SubObjects[ 0 ].MaterialName ).ToArray() );
				Assert.All( planes, p => Assert.True( p.ThisIsSkyGeometry && !p.CastShadows && p.RenderQueueGroup == RenderQueueGroups.SkiesEarly ) );

				//drawn about the camera, halfway to the far plane, even with models hidden
				camera.Position = new Vec3( 100, 50, 0 );
				// With models hidden the box is not drawn, but the sky still is.
				camera.DrawModels = false;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Equal( camera.Position, sky.Position );
				// The scale is (0.1 + 1000) / 2 = 500.05.
				Assert.Equal( ( camera.NearClipDistance + camera.FarClipDistance ) / 2, sky.Scale.X, 3 );
				// The six planes give two triangles each.
				Assert.Equal( 6 * 2, LastFrameTriangles() );
				// The sky node stays out of the queries even at its own position.
				Assert.Empty( NodesIn( new Sphere( camera.Position, 10 ) ) );

				scene._ResetSkyBox();
				Assert.Equal( nodes, scene.SceneNodes.Count );
				Assert.Equal( "", scene.GetSkyBoxTextureName() );
				camera.DrawModels = true;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// The 12 triangles are the box again; the sky planes are gone.
				Assert.Equal( 12, LastFrameTriangles() );
			} );
		}

		//a host whose lights are the scene's visible lights
		class LightingHost : TestRenderer.LowLevelMethods
		{
			public List<string> asked = new List<string>();

			public override void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights )
			{
				// The host records each camera it is asked about.
				asked.Add( camera.Name );
				foreach( RenderLight light in SceneManager.Instance.RenderLights )
				{
					// Only visible lights go to the camera, so hiding a light takes it out of the
					// frame.
					if( light.Visible )
						outLights.Add( new LightItem( light, true ) );
				}
			}
		}

		[Fact]
		public void TheHostsLightsForTheCameraReachTheFrame()
		{
			LightingHost host = new LightingHost();
			WithScene( delegate( Camera camera )
			{
				SceneManager scene = SceneManager.Instance;
				CreateBoxNode( Vec3.Zero );
				RenderLight point = scene.CreateLight();
				RenderLight spot = scene.CreateLight();
				spot.Type = RenderLightType.Spot;
				List<RenderLight> affecting = new List<RenderLight>();
				// On each Render event the lights that affect the current frustum are collected.
				scene.Render += ( c, onlyShadowCasters ) => affecting.AddRange( scene._GetLightsAffectingFrustum() );

				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Equal( new[] { "MainCamera" }, host.asked );
				Assert.Equal( 2, affecting.Count );
				Assert.Contains( point, affecting );
				Assert.Contains( spot, affecting );
				// The frame counts both lights.
				Assert.Equal( 2, LastFrameLights() );

				affecting.Clear();
				spot.Visible = false;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// The hidden spot is not handed on by the host, so only the point light remains.
				Assert.Equal( new[] { point }, affecting );

				affecting.Clear();
				point.Dispose();
				// A disposed light leaves the scene's light list.
				Assert.DoesNotContain( point, scene.RenderLights );
				Assert.True( RendererWorld.Instance.RenderFrame() );
				Assert.Empty( affecting );
				Assert.Equal( 0, LastFrameLights() );

				//without dynamic lighting the host is not asked
				host.asked.Clear();
				scene.EnableDynamicLighting = false;
				spot.Visible = true;
				Assert.True( RendererWorld.Instance.RenderFrame() );
				// With dynamic lighting off the host is never called, even though the spot is
				// visible again.
				Assert.Empty( host.asked );
				Assert.Equal( 0, LastFrameLights() );
			}, host );
		}

		//the stand-in's look at the stencil shadow casters found for a light for the last camera it rendered
		[DllImport( "OgreMain" )]
		static extern unsafe int StandIn_SceneManager_getShadowCasters( void* sceneManager, void* light, [Out] IntPtr[] casters, int size );

		//a host that lights with the scene's visible lights and takes each shadow camera as it is
		class ShadowHost : LightingHost
		{
			/// <summary>
			/// The light of each shadow map camera setup is recorded. skipThisShadowmap is left
			/// unchanged, so every shadow map is drawn.
			/// </summary>
			public List<RenderLight> shadowCameraSetups = new List<RenderLight>();

			public override void OnGetShadowmapCameraSetup( Camera mainCamera, RenderLight light, int directionalLightPSSMTextureIndex,
				int pointLightFaceIndex, Camera lightCamera, ref bool skipThisShadowmap )
			{
				shadowCameraSetups.Add( light );
			}
		}

		[Fact]
		public unsafe void ShadowsAreFoundForTheLightsAndPassesHearTheObjectsDrawnWithThem()
		{
			ShadowHost host = new ShadowHost();
			// The data folder is disposed when the test ends.
			using( DataFolder dataFolder = new DataFolder( nameof( SceneTests ) ) )
			{
				//the stencil shadow materials' shader and templates
				dataFolder.CopyExampleData();
				WithScene( delegate( Camera camera )
				{
					SceneManager scene = SceneManager.Instance;
					SceneNode[] nodes = { CreateBoxNode( Vec3.Zero ), CreateBoxNode( new Vec3( 3, 0, 0 ) ), CreateBoxNode( new Vec3( -3, 0, 0 ) ) };
					// The third box is set not to cast shadows.
					nodes[ 2 ].MovableObjects[ 0 ].CastShadows = false;
					RenderLight light = scene.CreateLight();
					light.Type = RenderLightType.Spot;

					//stencil shadows: the host finds the light's casters, the stand-in keeps those that cast shadows
					List<RenderLight> asked = new List<RenderLight>();
					// This hook replaces the search for shadow casters and offers all three nodes.
					scene._FindStencilShadowCastersForLight = delegate( RenderLight l, Camera c, List<SceneNode> outSceneNodes, List<StaticMeshObject> outStaticMeshObjects )
					{
						asked.Add( l );
						outSceneNodes.AddRange( nodes );
					};
					scene.ShadowTechnique = ShadowTechniques.Stencil;
					Assert.True( RendererWorld.Instance.RenderFrame() );
					Assert.Equal( new[] { light }, asked );
					IntPtr[] casters = new IntPtr[ 4 ];
					// Of the three nodes offered, two come back because the third box does not
					// cast shadows. The array has room for four, so an extra caster would show in
					// the count.
					Assert.Equal( 2, StandIn_SceneManager_getShadowCasters( SceneManager.nativeSceneManager, light.nativeLight, casters, casters.Length ) );
					Assert.Equal( nodes.Take( 2 ).Select( n => (IntPtr)n.MovableObjects[ 0 ].nativeHandle ), casters.Take( 2 ) );
					// Stencil shadows use no shadow map camera.
					Assert.Empty( host.shadowCameraSetups );

					//shadow maps: one shadow camera for the spot light, which draws the casters alone
					scene.ShadowTechnique = ShadowTechniques.ShadowmapMedium;
					asked.Clear();
					Assert.True( RendererWorld.Instance.RenderFrame() );
					// Under shadow maps the stencil caster search is not called.
					Assert.Empty( asked );
					Assert.Equal( new[] { light }, host.shadowCameraSetups );
					int triangles, batches, lights;
					IList<RenderStatisticsInfo.CameraInfo> cameras;
					RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
					RenderStatisticsInfo.CameraInfo shadowMap = Assert.Single( cameras, c => c.CameraPurpose == Camera.Purposes.ShadowMap );
					Assert.Equal( 2, shadowMap.SceneNodes );
					// The shadow camera draws the two boxes that cast shadows, 24 triangles, while
					// the main camera draws all three boxes, 36 triangles.
					Assert.Equal( 24, shadowMap.Triangles );
					Assert.Equal( 36, Assert.Single( cameras, c => c.CameraName == "MainCamera" ).Triangles );

					//the handler of a pass hears where the object drawn with it is
					Material material = MaterialManager.Instance.Create( "Test/Listened" );
					Pass listened = material.CreateTechnique().CreatePass();
					( (MeshObject)nodes[ 1 ].MovableObjects[ 0 ] ).SubObjects[ 0 ].MaterialName = material.Name;
					List<Vec3> heard = new List<Vec3>();
					listened.RenderObjectPass += ( pass, position ) => heard.Add( position );
					Assert.True( RendererWorld.Instance.RenderFrame() );
					// The pass reports once, with the position of box 1.
					Assert.Equal( new[] { new Vec3( 3, 0, 0 ) }, heard );
				}, host );
			}
		}

		static int LastFrameLights()
		{
			int triangles, batches, lights;
			IList<RenderStatisticsInfo.CameraInfo> cameras;
			RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
			// This is the light count of the last rendered frame, so callers read it after
			// RenderFrame.
			return lights;
		}

		[Fact]
		public void ALightsRangeFollowsItsAttenuationAndASpotLightsPlanesHoldItsCone()
		{
			ColorValue white = new ColorValue( 1, 1, 1 ), black = new ColorValue( 0, 0, 0 );
			//the distance at which the light falls to a hundredth of its brightest colour
			Assert.Equal( Math.Sqrt( 99 ), LightUtils.CalculateAttenuationRange( white, black, 1, 0, 1 ), 3 );
			Assert.Equal( 49, LightUtils.CalculateAttenuationRange( new ColorValue( 0.5f, 0.2f, 0 ), black, 0, 1, 1 ), 3 );
			// The range depends on the brightest component: 0.5 in the diffuse or 0.5 in the
			// specular gives the same 49.
			Assert.Equal( 49, LightUtils.CalculateAttenuationRange( black, new ColorValue( 0, 0, 0.5f ), 0, 1, 1 ), 3 );
			// With no attenuation terms the light never fades, so its range is infinite; a black
			// light has a range of 0.
			Assert.Equal( float.PositiveInfinity, LightUtils.CalculateAttenuationRange( white, black, 0, 0, 1 ) );
			Assert.Equal( 0, LightUtils.CalculateAttenuationRange( black, black, 1, 0, 1 ) );

			WithScene( delegate( Camera camera )
			{
				RenderLight spot = SceneManager.Instance.CreateLight();
				spot.Type = RenderLightType.Spot;
				spot.Position = new Vec3( 1, 2, 3 );
				spot.Direction = Vec3.XAxis;
				spot.AttenuationFar = 10;
				spot.SpotlightOuterAngle = new Degree( 60 ).InRadians();
				// A point counts as lit when none of the spot's clip planes has it at a positive
				// distance.
				Func<Vec3, bool> lit = delegate( Vec3 point )
				{
					foreach( Plane plane in spot.SpotLightClipPlanes )
					{
						if( plane.GetDistance( point ) > 0 )
							return false;
					}
					return true;
				};
				// (9,2,3) is 8 units ahead along x, inside the range of 10. (6,4,3) is about 22
				// degrees off the axis.
				Assert.True( lit( new Vec3( 9, 2, 3 ) ) );
				Assert.True( lit( new Vec3( 6, 4, 3 ) ) );
				// (12,2,3) is 11 ahead, past the range. (-1,2,3) is behind the light. (4,2,6) is
				// 45 degrees off the axis, outside the cone.
				Assert.False( lit( new Vec3( 12, 2, 3 ) ) );
				Assert.False( lit( new Vec3( -1, 2, 3 ) ) );
				Assert.False( lit( new Vec3( 4, 2, 6 ) ) );

				//the planes follow the light
				spot.Direction = -Vec3.XAxis;
				// After the turn, (-5,2,3) is 6 units ahead and (9,2,3) is behind.
				Assert.True( lit( new Vec3( -5, 2, 3 ) ) );
				Assert.False( lit( new Vec3( 9, 2, 3 ) ) );
			} );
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
				// The far box moves from x = 30 to 5 between the two frames.
				far.Position = new Vec3( 5, 0, 0 );
				Assert.True( RendererWorld.Instance.RenderFrame() );

				// The sphere at x = 6.5 with radius 1 reaches the moved box, which spans x = 4..6.
				Assert.Equal( new[] { far }, NodesIn( new Sphere( new Vec3( 6.5f, 0, 0 ), 1 ) ) );
				Assert.Equal( new[] { near }, NodesIn( new Sphere( new Vec3( 0, 0, 2 ), 1.5f ) ) );
				Assert.Empty( NodesIn( new Sphere( new Vec3( 30, 0, 0 ), 3 ) ) );
				Assert.Equal( new[] { near }, NodesOn( new Ray( new Vec3( 0, 0, 10 ), new Vec3( 0, 0, -20 ) ) ) );
				// The ray runs 20 units down from (5,10,0) and passes through the moved box.
				Assert.Equal( new[] { far }, NodesOn( new Ray( new Vec3( 5, 10, 0 ), new Vec3( 0, -20, 0 ) ) ) );

				//both boxes were in view of the camera and drawn, 12 triangles each
				int triangles, batches, lights;
				IList<RenderStatisticsInfo.CameraInfo> cameras;
				RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
				Assert.Equal( 24, triangles );

				Vec2 screen;
				Assert.True( camera.ProjectToScreenCoordinates( new Vec3( 5, 5, 0 ), out screen ) );
				// At depth 10 the 90 degree view spans ±10. So (5,5,0) has x = 0.5 in normalized
				// coordinates, which gives a screen x of 0.75. Its y is also 0.5, and screen y
				// grows downward, so it comes out at 0.25.
				Assert.Equal( 0.75f, screen.X, 3 );
				Assert.Equal( 0.25f, screen.Y, 3 );
			} );
		}
	}
}
