using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Engine;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	//2D GUI drawing on the main viewport, with the data folder of the example (its font definition,
	//GUI shader and white texture), copied to a temporary folder.
	[Collection( "Renderer" )]
	public class GuiRendererTests : IDisposable
	{
		//the window the data folder starts the renderer in
		const int width = 320;
		const int height = 240;

		DataFolder dataFolder = new DataFolder( nameof( GuiRendererTests ) );
		TestRenderer.Timer timer = new TestRenderer.Timer();
		Viewport viewport;
		GuiRenderer renderer;

		public GuiRendererTests()
		{
			dataFolder.CopyExampleData();
			Assert.True( dataFolder.StartRenderer( timer ) );
			viewport = RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Camera" ) );
			renderer = new GuiRenderer( viewport );
		}

		public void Dispose()
		{
			dataFolder.Dispose();
		}

		void RenderFrame()
		{
			timer.time += .1f;
			Assert.True( RendererWorld.Instance.RenderFrame() );
		}

		RenderStatisticsInfo.CameraInfo LastFrame()
		{
			int triangles, batches, lights;
			IList<RenderStatisticsInfo.CameraInfo> cameras;
			RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lights, out cameras );
			return Assert.Single( cameras );
		}

		//the stand-in's look at what the scene manager queued or drew for the last camera it rendered
		[DllImport( "OgreMain" )]
		static extern unsafe int StandIn_RenderQueue_getCount( void* sceneManager );
		[DllImport( "OgreMain" )]
		static extern unsafe int StandIn_RenderQueue_getItem( void* sceneManager, int index, out int group,
			out RenderOperationType operationType, out OgreMatrix4 transform, [Out] Vertex[] vertices, int verticesSize );

		//a vertex of a GUI batch: its position in screen space (-1..1, y up), colour and texture coordinates
		[StructLayout( LayoutKind.Sequential )]
		struct Vertex
		{
			public Vec3 position;
			public uint color;
			public Vec2 texCoord;
		}

		class Batch
		{
			public int group;
			public RenderOperationType operationType;
			public Vertex[] vertices;
		}

		//the batches drawn for the last camera rendered, in the order drawn
		static unsafe List<Batch> Drawn()
		{
			List<Batch> result = new List<Batch>();
			int count = StandIn_RenderQueue_getCount( SceneManager.nativeSceneManager );
			for( int n = 0; n < count; n++ )
			{
				Batch batch = new Batch();
				Vertex[] vertices = new Vertex[ 1024 ];
				OgreMatrix4 transform;
				int vertexCount = StandIn_RenderQueue_getItem( SceneManager.nativeSceneManager, n, out batch.group,
					out batch.operationType, out transform, vertices, vertices.Length * sizeof( Vertex ) );
				Array.Resize( ref vertices, vertexCount );
				batch.vertices = vertices;
				result.Add( batch );
			}
			return result;
		}

		//the materials of the renderer's batches
		static List<_GuiRendererMaterial> GuiMaterials()
		{
			List<_GuiRendererMaterial> result = new List<_GuiRendererMaterial>();
			foreach( HighLevelMaterial material in HighLevelMaterialManager.Instance.Materials )
			{
				if( material is _GuiRendererMaterial )
					result.Add( (_GuiRendererMaterial)material );
			}
			return result;
		}

		static Pass FirstPass( HighLevelMaterial material )
		{
			return material.BaseMaterial.Techniques[ 0 ].Passes[ 0 ];
		}

		//a quad's rectangle in screen space from its first and third vertex
		static Rect QuadRect( Batch batch, int quad )
		{
			Vec3 a = batch.vertices[ quad * 6 ].position;
			Vec3 b = batch.vertices[ quad * 6 + 2 ].position;
			return new Rect( a.X, a.Y, b.X, b.Y );
		}

		static void AssertRect( Rect expected, Rect actual, float precision )
		{
			Assert.InRange( actual.Left, expected.Left - precision, expected.Left + precision );
			Assert.InRange( actual.Top, expected.Top - precision, expected.Top + precision );
			Assert.InRange( actual.Right, expected.Right - precision, expected.Right + precision );
			Assert.InRange( actual.Bottom, expected.Bottom - precision, expected.Bottom + precision );
		}

		/////////////////////////////////////////

		[Fact]
		public void DrawsAQuadALineATextAndTheWatermark()
		{
			Font font = renderer.DefaultFont;
			Assert.NotNull( font );
			renderer.AddQuad( new Rect( .25f, .25f, .75f, .5f ), new ColorValue( 1, 0, 0 ) );
			renderer.AddLine( new Vec2( .1f, .1f ), new Vec2( .9f, .1f ), new ColorValue( 0, 1, 0 ) );
			renderer.AddText( "Hi", new Vec2( .5f, .8f ) );
			RenderFrame();

			//over the scene, in the order added, and the watermark last
			List<Batch> drawn = Drawn();
			Assert.Equal( 4, drawn.Count );
			Assert.All( drawn, b => Assert.Equal( (int)InternalRenderQueueGroupID.Overlay, b.group ) );
			Assert.Equal( 4, LastFrame().Batches );
			Assert.Equal( 2 + 2 * 2 + 2, LastFrame().Triangles );

			Batch quad = drawn[ 0 ];
			Assert.Equal( RenderOperationType.TriangleList, quad.operationType );
			Assert.Equal( new Vec3[] { new Vec3( -.5f, .5f, 0 ), new Vec3( -.5f, 0, 0 ), new Vec3( .5f, 0, 0 ),
				new Vec3( .5f, 0, 0 ), new Vec3( .5f, .5f, 0 ), new Vec3( -.5f, .5f, 0 ) },
				Array.ConvertAll( quad.vertices, v => v.position ) );
			ColorValue red = new ColorValue( 1, 0, 0 );
			Assert.Equal( RenderSystem.Instance.ConvertColorValue( ref red ), quad.vertices[ 0 ].color );

			Batch line = drawn[ 1 ];
			Assert.Equal( RenderOperationType.LineList, line.operationType );
			Assert.Equal( 2, line.vertices.Length );
			Assert.True( line.vertices[ 0 ].position.Equals( new Vec3( -.8f, .8f, 0 ), 1e-5f ) );
			Assert.True( line.vertices[ 1 ].position.Equals( new Vec3( .8f, .8f, 0 ), 1e-5f ) );

			//a glyph quad for each character, at the position and one advance apart, to a pixel
			Batch text = drawn[ 2 ];
			Assert.Equal( 12, text.vertices.Length );
			float pixel = 2f / width;
			Rect h = QuadRect( text, 0 );
			Rect i = QuadRect( text, 1 );
			Assert.InRange( h.Left, -pixel, pixel );
			float advance = font.GetCharacterWidth( renderer, 'H' ) * 2;
			Assert.InRange( i.Left - h.Left, advance - pixel, advance + pixel );
			Assert.InRange( h.Top, -( .8f * 2 - 1 ) - 2f / height, -( .8f * 2 - 1 ) + 2f / height );
			float widthH;
			int textureIndex;
			Vec2 offset, size;
			Rect texCoords;
			font.GetCharacterInfo( renderer, 'H', out widthH, out textureIndex, out offset, out size, out texCoords );
			Assert.Equal( new Vec2( texCoords.Left, texCoords.Top ), text.vertices[ 0 ].texCoord );

			//the watermark: a 128.5 pixel square in the top right corner, see-through
			Batch watermark = drawn[ 3 ];
			Rect corner = QuadRect( watermark, 0 );
			Assert.Equal( 1 - 2 * 128.5f / width, corner.Left, 4 );
			Assert.Equal( 1 - 2 * 128.5f / height, corner.Bottom, 4 );
			Assert.True( corner.Right >= 1 && corner.Top >= 1 );
			ColorValue colour = new ColorValue( 1, 1, 1, .3f );
			Assert.Equal( RenderSystem.Instance.ConvertColorValue( ref colour ), watermark.vertices[ 0 ].color );

			//textures: white under the quad and the line, the font's under the text, and the watermark's image
			List<string> textures = GuiMaterials().ConvertAll( m => FirstPass( m ).TextureUnitStates[ 0 ].TextureName );
			Assert.Equal( 2, textures.FindAll( t => t == "Materials\\Common\\White.jpg" ).Count );
			Assert.Single( textures, t => font.IsUseTexture( TextureManager.Instance.Load( t ) ) );
			Assert.Equal( 3, new HashSet<string>( textures ).Count );
		}

		[Fact]
		public void AFrameCountsTheRendererAndTheBatchesItDrawsForTheCamera()
		{
			renderer.PushRenderBehindScene( true );
			renderer.AddQuad( new Rect( .25f, .25f, .75f, .5f ), new ColorValue( 1, 0, 0 ) );
			renderer.AddText( "Hi", new Vec2( .5f, .8f ) );
			renderer.PopRenderBehindScene();
			renderer.AddQuad( new Rect( .1f, .1f, .2f, .2f ), new ColorValue( 0, 1, 0 ) );
			RenderFrame();

			//two queued behind the scene, the quad and the watermark drawn over it
			RenderStatisticsInfo.CameraInfo camera = LastFrame();
			Assert.Equal( new[] { 1, 4, 4 }, new[] { camera.GuiRenderers, camera.GuiBatches, camera.Batches } );
		}

		[Fact]
		public void AClipRectangleCutsAQuadAndItsTextureAndDropsAQuadOutsideIt()
		{
			Texture texture = TextureManager.Instance.Load( "Materials\\Common\\White.jpg" );
			renderer.PushClipRectangle( new Rect( .2f, .2f, .6f, .8f ) );
			renderer.AddQuad( new Rect( .4f, .4f, .8f, .6f ), new Rect( 0, 0, 1, 1 ), texture );
			renderer.AddQuad( new Rect( .7f, .4f, .9f, .6f ), new ColorValue( 1, 1, 1 ) );
			renderer.PopClipRectangle();
			RenderFrame();

			//the cut quad and the watermark
			List<Batch> drawn = Drawn();
			Assert.Equal( 2, drawn.Count );
			Batch quad = drawn[ 0 ];
			AssertRect( new Rect( -.2f, .2f, .2f, -.2f ), QuadRect( quad, 0 ), 1e-5f );
			Assert.Equal( new Vec2( 0, 0 ), quad.vertices[ 0 ].texCoord );
			Assert.Equal( .5f, quad.vertices[ 2 ].texCoord.X, 5 );
			Assert.Equal( 1, quad.vertices[ 2 ].texCoord.Y, 5 );
		}

		[Fact]
		public void WordWrapBreaksAtTheWidthAndDrawsTheLinesThatFitTheHeight()
		{
			Font font = renderer.DefaultFont;
			string text = "aaa bbb ccc";
			float lineWidth = font.GetTextLength( renderer, text ) - font.GetCharacterWidth( renderer, ' ' ) * .5f;

			Assert.Equal( 2, renderer.AddTextWordWrap( text, new Rect( .1f, .1f, .1f + lineWidth, .5f ), HorizontalAlign.Left, false,
				VerticalAlign.Top, 0, new ColorValue( 1, 1, 1 ) ) );
			RenderFrame();
			//"aaa bbb" (seven glyphs) at the top, "ccc" a line below
			List<Batch> drawn = Drawn();
			Assert.Equal( 3, drawn.Count );
			Assert.Equal( 7 * 6, drawn[ 0 ].vertices.Length );
			Assert.Equal( 3 * 6, drawn[ 1 ].vertices.Length );
			float pixel = 2f / height;
			Assert.InRange( QuadRect( drawn[ 0 ], 0 ).Top, -( .1f * 2 - 1 ) - pixel, -( .1f * 2 - 1 ) + pixel );
			float second = -( ( .1f + font.Height ) * 2 - 1 );
			Assert.InRange( QuadRect( drawn[ 1 ], 0 ).Top, second - pixel, second + pixel );

			//a line is drawn where it starts within the height: the first only, in a rectangle not a line high
			Assert.Equal( 1, renderer.AddTextWordWrap( text, new Rect( .1f, .1f, .1f + lineWidth, .1f + font.Height * .9f ),
				HorizontalAlign.Left, false, VerticalAlign.Top, 0, new ColorValue( 1, 1, 1 ) ) );
			RenderFrame();
			drawn = Drawn();
			Assert.Equal( 2, drawn.Count );
			Assert.Equal( 7 * 6, drawn[ 0 ].vertices.Length );
		}

		[Fact]
		public void ATextIsAsLongAsItsLongestLineAndRightAlignedEndsAtThePosition()
		{
			Font font = renderer.DefaultFont;
			float length = font.GetTextLength( renderer, "abc" );
			Assert.Equal( font.GetCharacterWidth( renderer, 'a' ) + font.GetCharacterWidth( renderer, 'b' ) +
				font.GetCharacterWidth( renderer, 'c' ), length, 5 );
			Assert.Equal( length, font.GetTextLength( renderer, "ab\nabc" ) );

			renderer.AddText( "abc", new Vec2( .8f, .5f ), HorizontalAlign.Right, VerticalAlign.Top );
			RenderFrame();
			Rect first = QuadRect( Drawn()[ 0 ], 0 );
			Assert.InRange( first.Left, ( .8f - length ) * 2 - 1 - 2f / width, ( .8f - length ) * 2 - 1 + 2f / width );

			//in pixels on a viewport of this aspect ratio: widths are parts of the screen height
			//divided by the aspect ratio
			renderer.AspectRatio = (float)width / height;
			Assert.Equal( length * height, font.GetTextLength( renderer, "abc" ) * width, 3 );
		}

		[Fact]
		public void TheCacheKeepsTheBatchOfAnUnchangedItemForTheNextFrame()
		{
			Rect rectangle = new Rect( .1f, .1f, .2f, .2f );
			Func<List<string>> materials = () => GuiMaterials().ConvertAll( m => m.Name );
			renderer.AddQuad( rectangle, new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			List<string> first = materials();

			renderer.AddQuad( rectangle, new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			Assert.Equal( first, materials() );

			//a moved quad is a new batch, with its own vertices
			renderer.AddQuad( new Rect( .3f, .1f, .4f, .2f ), new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			Assert.Equal( first.Count + 1, materials().Count );
			Assert.Equal( .3f * 2 - 1, Drawn()[ 0 ].vertices[ 0 ].position.X, 5 );

			//without the cache, each frame makes the batches anew
			renderer.EnableCache = false;
			renderer.AddQuad( rectangle, new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			List<string> uncached = materials();
			renderer.AddQuad( rectangle, new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			Assert.Empty( new HashSet<string>( materials() ).Intersect( uncached ) );
		}

		[Fact]
		public void ModesSetTheBatchesMadeWhileTheyAreOn()
		{
			//behind the scene: queued with the scene, not drawn over it
			renderer.PushRenderBehindScene( true );
			renderer.AddQuad( new Rect( .1f, .1f, .2f, .2f ), new ColorValue( 1, 1, 1 ) );
			renderer.PopRenderBehindScene();
			//added to what lies under it
			renderer.PushSpecialBlendingType( GuiRenderer.BlendingTypes.AlphaAdd );
			renderer.AddQuad( new Rect( .3f, .1f, .4f, .2f ), new ColorValue( 1, 1, 1 ) );
			renderer.PopSpecialBlendingType();
			//with the shader of the mode and its textures
			renderer.PushCustomShaderMode( "Materials\\Common\\GuiRendering.cg_hlsl",
				new[] { new GuiRenderer.CustomShaderModeTexture( "Materials\\Common\\White.jpg", true ) },
				new[] { new GuiRenderer.CustomShaderModeParameter( "intensity", new Vec4( 1, 2, 3, 4 ) ) } );
			renderer.AddQuad( new Rect( .5f, .1f, .6f, .2f ), new ColorValue( 1, 1, 1 ) );
			renderer.PopCustomShaderMode();
			//the output geometry scaled
			renderer._OutGeometryScalingEnabled = true;
			renderer._OutGeometryScaling = new Vec2( .5f, .25f );
			renderer.AddLine( new Vec2( 0, 0 ), new Vec2( 1, 1 ), new ColorValue( 1, 1, 1 ) );
			renderer._OutGeometryScalingEnabled = false;
			RenderFrame();

			//each item once, and the watermark
			List<Batch> drawn = Drawn();
			Assert.Equal( 5, drawn.Count );
			Assert.Equal( (int)InternalRenderQueueGroupID.Queue1, drawn[ 0 ].group );
			Assert.Equal( -.8f, drawn[ 0 ].vertices[ 0 ].position.X, 5 );
			Assert.All( drawn.GetRange( 1, 4 ), b => Assert.Equal( (int)InternalRenderQueueGroupID.Overlay, b.group ) );

			List<_GuiRendererMaterial> materials = GuiMaterials();
			Assert.Single( materials, m => FirstPass( m ).DestBlendFactor == SceneBlendFactor.One );
			_GuiRendererMaterial custom = Assert.Single( materials, m => m.TextureCount == 2 );
			Assert.Equal( "Materials\\Common\\White.jpg", FirstPass( custom ).TextureUnitStates[ 1 ].TextureName );

			Batch line = drawn[ 3 ];
			Assert.True( line.vertices[ 0 ].position.Equals( new Vec3( -.5f, .25f, 0 ), 1e-5f ) );
			Assert.True( line.vertices[ 1 ].position.Equals( new Vec3( .5f, -.25f, 0 ), 1e-5f ) );
		}

		[Fact]
		public void ARendererDrawsOnItsViewportOnlyAndAGuiInTheSceneWhenTheGameQueuesIt()
		{
			Viewport second = RendererWorld.Instance.RenderWindow.AddViewport( SceneManager.Instance.CreateCamera( "Second" ), 1 );
			renderer.ChangeViewport( second );
			renderer.AddQuad( new Rect( .1f, .1f, .2f, .2f ), new ColorValue( 1, 1, 1 ) );
			RenderFrame();
			Func<string, int> batches = name =>
			{
				int triangles, all, lights;
				IList<RenderStatisticsInfo.CameraInfo> cameras;
				RendererWorld.Instance.perFrameStatistics.GetLastFrameStatistics( out triangles, out all, out lights, out cameras );
				return new List<RenderStatisticsInfo.CameraInfo>( cameras ).Find( c => c.CameraName == name ).Batches;
			};
			Assert.Equal( 0, batches( "Camera" ) );
			Assert.Equal( 2, batches( "Second" ) );

			//a GUI on a scene node is queued by the game with the scene
			SceneNode node = new SceneNode();
			GuiRenderer inScene = new GuiRenderer( node );
			SceneManager.RenderDelegate queue = ( camera, onlyShadowCasters ) => inScene._AddToRenderQueue( camera, RenderQueueGroups.Main );
			SceneManager.Instance.Render += queue;
			renderer.Dispose();
			inScene.AddQuad( new Rect( 0, 0, 1, 1 ), new ColorValue( 1, 1, 1 ) );
			inScene.AddText( "in the scene", new Vec2( 0, 0 ) );
			RenderFrame();
			SceneManager.Instance.Render -= queue;
			//the first viewport rendered draws the scene's GUI items, which are then done with; the
			//disposed renderer draws nothing, not even the watermark
			Assert.Equal( 2, batches( "Camera" ) );
			Assert.Equal( 0, batches( "Second" ) );
		}
	}
}
