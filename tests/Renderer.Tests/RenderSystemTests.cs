/*
 * Starts the renderer in a WinForms window and records, in the shared heard list, what
 * render-target listeners, render-queue listeners and render-system events report during frames,
 * then compares that list with the expected order. Each test clears heard before the part it
 * checks and calls Shutdown in a finally block, so the next test can start the renderer again.
 * ScissorTest reads the private native root through a DynamicMethod and passes it to an OgreMain
 * export to read the current scissor rectangle; ScissorProbe samples it when the main queue group
 * starts. Other tests check per-frame statistics, removing listeners and viewports, a Direct3D
 * device loss and an occlusion query.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Reflection.Emit;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Engine.MathEx;
using Engine.Renderer;
using Xunit;

namespace Renderer.Tests
{
	/// <summary>
	/// tests in one xUnit collection do not run in parallel, which the static heard list and the
	/// single RendererWorld instance rely on.
	/// </summary>
	[Collection( "Renderer" )]
	public class RenderSystemTests
	{
		//what the hooks heard, in order
		static List<string> heard = new List<string>();

		/// <summary>
		/// only the type name is kept, so entries read "RenderWindow" or "RenderTexture".
		/// </summary>
		static string NameOf( RenderTarget target )
		{
			return target.GetType().Name;
		}

		/// <summary>
		/// each hook appends a tagged entry to heard; the viewport hooks name the viewport's
		/// camera, so the entries show which viewport was updated.
		/// </summary>
		class TargetListener : RenderTargetListener
		{
			protected override void OnPreRenderTargetUpdate( RenderTargetEvent evt ) { heard.Add( "pre target " + NameOf( evt.Source ) ); }
			protected override void OnPostRenderTargetUpdate( RenderTargetEvent evt ) { heard.Add( "post target " + NameOf( evt.Source ) ); }
			protected override void OnPreViewportUpdate( RenderTargetViewportEvent evt ) { heard.Add( "pre viewport " + evt.Source.ViewportCamera.Name ); }
			protected override void OnPostViewportUpdate( RenderTargetViewportEvent evt ) { heard.Add( "post viewport " + evt.Source.ViewportCamera.Name ); }
			protected override void OnViewportAdded( RenderTargetViewportEvent evt ) { heard.Add( "added " + evt.Source.ViewportCamera.Name ); }
			protected override void OnViewportRemoved( RenderTargetViewportEvent evt ) { heard.Add( "removed " + evt.Source.ViewportCamera.Name ); }
		}

		class QueueListener : RenderQueueListener
		{
			/// <summary>
			/// skipThisInvocation is left as passed, so the invocation runs.
			/// </summary>
			protected override void OnRenderQueueStarted( InternalRenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
			{
				heard.Add( "started " + queueGroupId + " " + invocation );
			}

			/// <summary>
			/// repeatThisInvocation is left as passed.
			/// </summary>
			protected override void OnRenderQueueEnded( InternalRenderQueueGroupID queueGroupId, string invocation, ref bool repeatThisInvocation )
			{
				heard.Add( "ended " + queueGroupId + " " + invocation );
			}
		}

		//the host gives every camera one light
		class OneLight : TestRenderer.LowLevelMethods
		{
			/// <summary>
			/// set after Init to a light created in the scene, and handed to every camera that
			/// asks.
			/// </summary>
			public RenderLight light;

			/// <summary>
			/// called for each camera being rendered; it adds the one light, so each camera counts
			/// one light in the statistics.
			/// </summary>
			public override void OnSceneManagementGetLightsForCamera( Camera camera, List<LightItem> outLights )
			{
				outLights.Add( new LightItem( light, false ) );
			}
		}

		//the stand-in's record of the render system's scissor test
		[DllImport( "OgreMain", CallingConvention = CallingConvention.Cdecl )]
		[return: MarshalAs( UnmanagedType.U1 )]
		static extern bool StandIn_RenderSystem_getScissorTest( IntPtr root, out int left, out int top, out int right, out int bottom );

		/// <summary>
		/// returns null when the native call reports no scissor test; otherwise the four out values
		/// give the rectangle.
		/// </summary>
		static Recti? ScissorTest()
		{
			//RendererWorld.NativeRoot, read by a method of the library's own
			DynamicMethod nativeRoot = new DynamicMethod( "NativeRoot", typeof( IntPtr ), Type.EmptyTypes, typeof( RendererWorld ), true );
			// the method is owned by RendererWorld with visibility checks skipped, so its IL can
			// load the non-public static field NativeRoot.
			ILGenerator il = nativeRoot.GetILGenerator();
			il.Emit( OpCodes.Ldsfld, typeof( RendererWorld ).GetField( "NativeRoot", BindingFlags.NonPublic | BindingFlags.Static ) );
			il.Emit( OpCodes.Ret );
			int left, top, right, bottom;
			// Invoke takes no arguments and returns the field's IntPtr boxed, which the cast
			// unboxes.
			if( !StandIn_RenderSystem_getScissorTest( (IntPtr)nativeRoot.Invoke( null, null ), out left, out top, out right, out bottom ) )
				return null;
			return new Recti( left, top, right, bottom );
		}

		//a node with a mesh object of two triangles
		static SceneNode CreateQuadNode()
		{
			// six indices make two triangles. The bounds are set by hand to a cube from -1 to 1
			// with radius 2.
			Mesh mesh = MeshManager.Instance.CreateManual( "Quad" );
			SubMesh subMesh = mesh.CreateSubMesh();
			subMesh.IndexData = IndexData.CreateFromArray( new int[] { 0, 1, 2, 0, 2, 3 }, 0, 6, false );
			mesh.SetBoundsAndRadius( new Bounds( -1, -1, -1, 1, 1, 1 ), 2 );
			SceneNode node = new SceneNode();
			// the mesh object is created by the name Quad that was just given to the manual mesh.
			node.Attach( SceneManager.Instance.CreateMeshObject( "Quad" ) );
			return node;
		}

		[Fact]
		public void AFrameCallsTheHooksOfEachTargetViewportAndQueueAndCountsWhatItRendered()
		{
			using( Form form = new Form() )
			{
				OneLight lights = new OneLight();
				// OpenGL at 320 by 240, with OneLight answering the per-camera light queries.
				Assert.True( RendererWorld.Init( "RenderSystem_GL", form.Handle, new Vec2i( 320, 240 ), lights, new TestRenderer.Timer() ) );
				try
				{
					RendererWorld world = RendererWorld.Instance;
					RenderWindow window = world.RenderWindow;
					//OpenGL has shader model 3 by its program instruction limit
					Assert.True( RenderSystem.Instance.IsOpenGL() && RenderSystem.Instance.HasShaderModel3() );
					// heard is cleared after Init, so only what this test sets up is recorded.
					heard.Clear();
					lights.light = SceneManager.Instance.CreateLight();
					CreateQuadNode();

					// the hooks are registered before the viewports are added, so the "added"
					// entries are heard.
					RenderSystem.Instance.RenderTargetPreUpdate += delegate( RenderTarget target ) { heard.Add( "render system pre update " + NameOf( target ) ); };
					TargetListener targetListener = new TargetListener();
					window.AddListener( targetListener );
					QueueListener queueListener = new QueueListener();
					SceneManager.Instance.AddRenderQueueListener( queueListener );

					//the scene, and over it a viewport that renders only the overlay group
					Viewport scene = window.AddViewport( SceneManager.Instance.CreateCamera( "Scene" ) );
					// z-order 1 puts this viewport over the scene viewport.
					Viewport overlay = window.AddViewport( SceneManager.Instance.CreateCamera( "Overlay" ), 1 );
					RenderQueueInvocationSequence sequence = world.CreateRenderQueueInvocationSequence( "OverlayOnly" );
					// the sequence runs only the Overlay group, under the invocation name "gui",
					// with shadows suppressed.
					sequence.Add( InternalRenderQueueGroupID.Overlay, "gui" ).SuppressShadows = true;
					overlay.RenderQueueInvocationSequenceName = "OverlayOnly";
					overlay.SetClearEveryFrame( false );
					// the relative rectangle maps to pixels: 0.5 of 320 is 160 and 0.5 of 240 is
					// 120, giving (160,120,320,240) as checked below.
					overlay.Dimensions = new Rect( .5f, .5f, .5f, .5f );
					//a texture rendered to with the same sequence, before the window
					Texture texture = TextureManager.Instance.Create( "Reflection", Texture.Type.Type2D, new Vec2i( 64, 32 ), 1, 0,
						PixelFormat.A8R8G8B8, Texture.Usage.RenderTarget );
					// the render target of the texture's buffer gets a viewport that runs the
					// overlay-only sequence.
					RenderTexture reflection = texture.GetBuffer().GetRenderTarget();
					reflection.AddViewport( SceneManager.Instance.CreateCamera( "Reflection" ) ).RenderQueueInvocationSequenceName = "OverlayOnly";

					Assert.True( world.RenderFrame() );

					List<string> expected = new List<string>();
					// the texture is rendered first and hears only "gui". The expected order puts
					// the viewport-added entries after it and before the window's pre update, so
					// they are reported during the frame.
					expected.AddRange( new string[] { "render system pre update RenderTexture", "started Overlay gui", "ended Overlay gui",
						"added Scene", "added Overlay", "render system pre update RenderWindow",
						"pre target RenderWindow", "pre viewport Scene" } );
					// the scene viewport has no sequence named, so each queue group starts and
					// ends in enum order with an empty invocation name, which leaves a trailing
					// space.
					foreach( InternalRenderQueueGroupID group in Enum.GetValues( typeof( InternalRenderQueueGroupID ) ) )
						expected.AddRange( new string[] { "started " + group + " ", "ended " + group + " " } );
					expected.AddRange( new string[] { "post viewport Scene", "pre viewport Overlay", "started Overlay gui",
						"ended Overlay gui", "post viewport Overlay", "post target RenderWindow" } );
					Assert.Equal( expected, heard );

					//the scene camera rendered the quad; the other cameras queued it but their sequence has no main group
					int triangles, batches, lightCount;
					IList<RenderStatisticsInfo.CameraInfo> cameras;
					world.perFrameStatistics.GetLastFrameStatistics( out triangles, out batches, out lightCount, out cameras );
					// 2 triangles in 1 batch come from the scene camera alone. The light count is
					// 3 because each of the three cameras is given the one light.
					Assert.Equal( new object[] { 2, 1, 3 }, new object[] { triangles, batches, lightCount } );
					// cameras are listed in render order, so the texture's camera comes first.
					Assert.Equal( new string[] { "Reflection", "Scene", "Overlay" }, new string[] { cameras[ 0 ].CameraName,
						cameras[ 1 ].CameraName, cameras[ 2 ].CameraName } );
					Assert.Equal( new object[] { Camera.Purposes.MainCamera, 1, 2, 1, 1 }, new object[] { cameras[ 1 ].CameraPurpose,
						cameras[ 1 ].SceneNodes, cameras[ 1 ].Triangles, cameras[ 1 ].Batches, cameras[ 1 ].Lights } );
					// the overlay camera saw the node but drew nothing, since its sequence holds
					// only the Overlay group.
					Assert.Equal( new object[] { 1, 0, 0, 1 }, new object[] { cameras[ 2 ].SceneNodes, cameras[ 2 ].Triangles,
						cameras[ 2 ].Batches, cameras[ 2 ].Lights } );

					//what the viewports were given stays with them
					Assert.Equal( "OverlayOnly", overlay.RenderQueueInvocationSequenceName );
					Assert.False( overlay.GetClearEveryFrame() );
					Assert.True( scene.GetClearEveryFrame() );
					Assert.Equal( new Recti( 160, 120, 320, 240 ), overlay.DimensionsInPixels );
					Assert.Equal( 1, overlay.ZOrder );

					window.RemoveListener( targetListener );
					targetListener.Dispose();
					SceneManager.Instance.RemoveRenderQueueListener( queueListener );
					queueListener.Dispose();
				}
				finally
				{
					// Shutdown runs even if an assert fails, so the next test can initialise
					// again.
					RendererWorld.Shutdown();
				}
			}
		}

		[Fact]
		public void ARemovedListenerHearsNothingAndARemovedViewportIsNoLongerRendered()
		{
			using( Form form = new Form() )
			{
				// TestRenderer.Start is used here instead of calling Init directly.
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				try
				{
					RenderWindow window = RendererWorld.Instance.RenderWindow;
					heard.Clear();
					TargetListener kept = new TargetListener();
					TargetListener removed = new TargetListener();
					window.AddListener( kept );
					window.AddListener( removed );
					// the second listener is removed before any frame, so each entry below appears
					// once, from the kept listener.
					window.RemoveListener( removed );
					removed.Dispose();

					//the active viewport is the one being rendered, and none between frames
					Viewport scene = window.AddViewport( SceneManager.Instance.CreateCamera( "Scene" ) );
					Viewport overlay = window.AddViewport( SceneManager.Instance.CreateCamera( "Overlay" ), 1 );
					List<Viewport> active = new List<Viewport>();
					QueueListener queueListener = new QueueListener();
					// records the active viewport at every render-target pre update.
					RenderSystem.Instance.RenderTargetPreUpdate += delegate( RenderTarget target ) { active.Add( RenderSystem.Instance.GetActiveViewport() ); };
					Assert.True( RendererWorld.Instance.RenderFrame() );
					Assert.Equal( new string[] { "added Scene", "added Overlay", "pre target RenderWindow", "pre viewport Scene", "post viewport Scene",
						"pre viewport Overlay", "post viewport Overlay", "post target RenderWindow" }, heard );
					// the window is the only target and has one pre update; no viewport is active
					// at that moment, and none is after the frame.
					Assert.Equal( new Viewport[] { null }, active );
					Assert.Null( RenderSystem.Instance.GetActiveViewport() );

					//a viewport with the z-order of another is refused
					Assert.Null( window.AddViewport( SceneManager.Instance.CreateCamera( "Third" ), 1 ) );

					heard.Clear();
					// disposing the viewport detaches it from the window at once; the kept
					// listener hears "removed Overlay" during the next frame.
					overlay.Dispose();
					Assert.Null( overlay.ParentRenderTarget );
					Assert.True( RendererWorld.Instance.RenderFrame() );
					Assert.Equal( new string[] { "removed Overlay", "pre target RenderWindow", "pre viewport Scene", "post viewport Scene",
						"post target RenderWindow" }, heard );

					window.RemoveListener( kept );
					kept.Dispose();
				}
				finally
				{
					RendererWorld.Shutdown();
				}
			}
		}

		[Fact]
		public void TheScissorRectangleOfATargetHoldsOnlyWhileItsViewportsRender()
		{
			using( Form form = new Form() )
			{
				Assert.True( TestRenderer.Start( form, new Vec2i( 320, 240 ), new TestRenderer.Timer() ) );
				try
				{
					RenderWindow window = RendererWorld.Instance.RenderWindow;
					window.AddViewport( SceneManager.Instance.CreateCamera( "Scene" ) );
					List<Recti?> duringFrame = new List<Recti?>();
					ScissorProbe probe = new ScissorProbe( duringFrame );
					SceneManager.Instance.AddRenderQueueListener( probe );

					// the first frame runs without a scissor test, which gives the null entry.
					Assert.True( RendererWorld.Instance.RenderFrame() );
					window.UseScissorTest = true;
					window.ScissorRectangle = new Recti( 10, 20, 110, 120 );
					Assert.True( RendererWorld.Instance.RenderFrame() );

					// during the second frame's main group the rectangle is the one that was set;
					// after the frame, no scissor test is left.
					Assert.Equal( new Recti?[] { null, new Recti( 10, 20, 110, 120 ) }, duringFrame );
					Assert.Null( ScissorTest() );

					SceneManager.Instance.RemoveRenderQueueListener( probe );
					probe.Dispose();
				}
				finally
				{
					RendererWorld.Shutdown();
				}
			}
		}

		//reads the scissor test when the main queue group starts
		class ScissorProbe : RenderQueueListener
		{
			/// <summary>
			/// the list is owned by the test, which reads it after the frames.
			/// </summary>
			List<Recti?> duringFrame;

			public ScissorProbe( List<Recti?> duringFrame )
			{
				this.duringFrame = duringFrame;
			}

			protected override void OnRenderQueueStarted( InternalRenderQueueGroupID queueGroupId, string invocation, ref bool skipThisInvocation )
			{
				// only Main is sampled, so each frame adds one entry.
				if( queueGroupId == InternalRenderQueueGroupID.Main )
					duringFrame.Add( ScissorTest() );
			}
		}

		[Fact]
		public void ADirect3DDeviceLostWithTheWindowModeRendersNothingUntilRestored()
		{
			using( Form form = new Form() )
			{
				// Direct3D9 with the default low-level methods, at 320 by 240.
				Assert.True( RendererWorld.Init( "RenderSystem_Direct3D9", form.Handle, new Vec2i( 320, 240 ), new TestRenderer.LowLevelMethods(),
					new TestRenderer.Timer() ) );
				try
				{
					RenderSystem renderSystem = RenderSystem.Instance;
					Assert.Contains( "Direct3D", renderSystem.Name );
					Assert.True( renderSystem.IsDirect3D() && !renderSystem.IsOpenGL() );
					Assert.True( renderSystem.HasShaderModel2() && renderSystem.HasShaderModel3() );
					Assert.NotNull( renderSystem.GPUDescription );
					renderSystem.ClearFrameBuffer( FrameBufferType.Color | FrameBufferType.Depth );

					RenderWindow window = RendererWorld.Instance.RenderWindow;
					window.AddViewport( SceneManager.Instance.CreateCamera( "Scene" ) );
					heard.Clear();
					renderSystem.RenderSystemEvent += delegate( RenderSystemEvents name ) { heard.Add( name.ToString() ); };
					renderSystem.RenderTargetPreUpdate += delegate( RenderTarget target ) { heard.Add( "pre update" ); };

					// a move or resize with false keeps the device, while true leaves it lost.
					window.WindowMovedOrResized( false );
					Assert.False( renderSystem.IsDeviceLost() );
					window.WindowMovedOrResized( true );
					Assert.True( renderSystem.IsDeviceLost() );
					// the frame while lost still returns true but has no pre update, so "pre
					// update" appears only once, after the restore.
					Assert.True( RendererWorld.Instance.RenderFrame() );
					Assert.True( renderSystem.RestoreDeviceAfterLost() );
					Assert.False( renderSystem.IsDeviceLost() );
					Assert.True( RendererWorld.Instance.RenderFrame() );
					Assert.Equal( new string[] { "DeviceLost", "DeviceRestored", "pre update" }, heard );

					//an occlusion query has its result once it ends
					HardwareOcclusionQuery query = renderSystem.CreateHardwareOcclusionQuery();
					query.BeginOcclusionQuery();
					Assert.True( query.IsStillOutstanding() );
					query.EndOcclusionQuery();
					Assert.False( query.IsStillOutstanding() );
					uint fragments;
					Assert.True( query.PullOcclusionQuery( out fragments ) );
					// the query was begun and ended with nothing drawn in between, and it counts 0
					// fragments.
					Assert.Equal( 0u, fragments );
					query.Dispose();
				}
				finally
				{
					RendererWorld.Shutdown();
				}
			}
		}
	}
}
